/*
 * Hosts the MAUI app as the launcher activity. On creation it routes process-wide unhandled and
 * unobserved task exceptions to a crash log and asks for notification permission on API 33+. When
 * a login token is stored, it also replaces the main page with a fresh MainPage. Other code also
 * calls LogUnhandledException, for received messages and download errors, and these write to the
 * same Fatal.log.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Microsoft.Maui;

namespace CollegeLiveApp
{
    /// <summary>
    /// The listed configuration changes are handled by the activity itself, so rotation or resizing
    /// doesn't recreate it and rerun OnCreate.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

#pragma warning disable CA1416 // Validate platform compatibility
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
#pragma warning restore CA1416 // Validate platform compatibility

            GrantNotificationPermission();
            NotificationReceived();
        }

        //FOR API 33+
        private void GrantNotificationPermission()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 33)
            {
                // Asks only when the permission is not yet granted; the prompt appears
                // asynchronously and OnCreate carries on meanwhile.
                if (this.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
                {
                    string[] Permissions = { Android.Manifest.Permission.PostNotifications };
                    RequestPermissions(Permissions, 10023);
                }
            }
        }

        private void NotificationReceived()
        {
            // Blocks the UI thread until the stored token is read; a logged-in user gets MainPage
            // with an empty argument, and otherwise the current main page stays.
            var task = Task.Run(async () => { return await SELDEVEX.CodeLibrary.IsLoggedIn(); });
            task.Wait();
            bool LoggedIn = task.Result;

            if (LoggedIn == true)
            {
                Microsoft.Maui.Controls.Application.Current.MainPage = new MainPage(String.Empty);
            }
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Wraps the inner exception with the handler's name as its message, so the log shows
            // which hook caught it.
            LogUnhandledException(new Exception(nameof(TaskSchedulerOnUnobservedTaskException), unobservedTaskExceptionEventArgs.Exception));
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            LogUnhandledException(new Exception(nameof(CurrentDomainOnUnhandledException), unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                // WriteAllText overwrites, so Fatal.log keeps only the latest entry, which is also
                // sent to logcat under "Crash Report"; any failure while logging is swallowed so
                // that logging cannot throw again.
                string filePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, "Fatal.log");
                string errorMessage = $"Time: {DateTime.Now}\r\nError: Unhandled Exception\r\n{exception}";
                File.WriteAllText(filePath, errorMessage);
                Android.Util.Log.Error("Crash Report", errorMessage);
            }
            catch (Exception) { }
        }
    }
}
