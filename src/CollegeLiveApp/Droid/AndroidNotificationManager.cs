/*
 * Posts Android notifications on one of two channels, "HighPriority" with sound and vibration or
 * "LowPriority" without sound, and raises an event when a notification is handed back into the
 * app. CreateNotification sets up the channels on first use if Initialize was not called. It then
 * builds an intent that either opens MainActivity or, when a file path is given, views that file.
 * It wraps the intent in a PendingIntent with a fresh request code and posts the result. The
 * static counters are shared by all instances, while the channel flag and manager references
 * belong to each instance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace CollegeLiveApp.Droid
{
    /// <summary>
    /// Every caller creates a fresh instance, so the counters are shared by all instances and
    /// each notification gets its own id and request code.
    /// </summary>
    public class AndroidNotificationManager
    {
        /// <summary>
        /// Request code for PendingIntent.GetActivity, incremented before each use so each
        /// notification gets a distinct pending intent; with UpdateCurrent, a reused code for an
        /// equal intent would replace the extras of the earlier one.
        /// </summary>
        public static int pendingIntentId;
        /// <summary>
        /// Extra keys under which the title and message ride on the intent.
        /// </summary>
        public const string TitleKey = "title";
        public const string MessageKey = "message";

        /// <summary>
        /// Per instance, so every fresh instance runs CreateNotificationChannel before its first
        /// notification; creating a channel whose id already exists does not add a second one.
        /// </summary>
        bool channelInitialized = false;
        /// <summary>
        /// Both fields are filled from the same system service lookup; which one posts depends only
        /// on HasAlert.
        /// </summary>
        Android.App.NotificationManager managerHighPriority = null!;
        Android.App.NotificationManager managerLowPriority = null!;
        static int messageId = -1;
        /// <summary>
        /// Holds the last notification built, and stays readable after CreateNotification returns.
        /// </summary>
        public Notification Notification = null!;
        string TXT_REPLY = null!;


        /// <summary>
        /// Raised by ReceiveNotification with a null sender and a NotificationEventArgs that
        /// carries the title and message.
        /// </summary>
        public event EventHandler NotificationReceived;

        public void Initialize()
        {
            CreateNotificationChannel();
        }

        public int CreateNotification(string title, string message, byte[]? Photo, string? FilePath, bool HasAlert)
        {
            if (channelInitialized == false)
            {
                CreateNotificationChannel();
            }

            // messageId starts at -1 and is incremented before and after notifying, so the first
            // notification posts id 0 and returns 1, and the next posts id 2.
            messageId++;
            Intent Intent = new(Android.App.Application.Context, typeof(MainActivity));
            if (FilePath is not null)
            {
                // A file path replaces the MainActivity intent with an ACTION_VIEW intent, so
                // tapping opens the file in an app that handles its MIME type.
                Intent = new(Intent.ActionView);

                Android.Webkit.MimeTypeMap? mimeTypeMap = Android.Webkit.MimeTypeMap.Singleton;
                Java.IO.File file = new(FilePath);
                // The extension is looked up without its dot, e.g. "report.pdf" gives "pdf".
                string Extention = System.IO.Path.GetExtension(FilePath).TrimStart('.');
                string mimeType = mimeTypeMap.GetMimeTypeFromExtension(Extention);
                Android.Net.Uri Uri;
                // From API 24 plain file URIs can't be passed to other apps, so a content URI from
                // the app's FileProvider is used, with authority package name plus
                // ".fileprovider"; older versions use a file URI.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                {
                    Uri = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", file);
                }
                else
                {
                    Uri = Android.Net.Uri.FromFile(file);
                }

                Intent.SetDataAndType(Uri, mimeType);

                // Lets the app that opens the file read the content URI.
                Intent.SetFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
            }

            // The extras go on whichever intent was chosen above.
            Intent.PutExtra(TitleKey, title);
            Intent.PutExtra(MessageKey, message);

            pendingIntentId++;
            var pendingIntentFlags = PendingIntentFlags.UpdateCurrent;
            // API 31 and later require a PendingIntent's mutability to be declared, so Immutable
            // is added there.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 31)
            {
                pendingIntentFlags = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
            }
            else
            {
                pendingIntentFlags = PendingIntentFlags.UpdateCurrent;
            }
            PendingIntent pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId, Intent, pendingIntentFlags);

            // HasAlert picks both the channel and the manager that posts. On API 26+ the channel
            // importance governs sound, while the builder defaults below apply on older versions.
            var ChannelID = (HasAlert == true) ? "HighPriority" : "LowPriority";
            var builder = new NotificationCompat.Builder(Android.App.Application.Context, ChannelID)
                                .SetAutoCancel(true)
                                .SetContentIntent(pendingIntent)
                                .SetContentTitle(title)
                                .SetContentText(message)
                                .SetSmallIcon(2131165425);
            if (HasAlert == true)
            {
                builder.SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);
            }
            else
            {
                builder.SetSound(null);
            }

            if (Photo is not null)
            {
                builder.SetLargeIcon(Android.Graphics.BitmapFactory.DecodeByteArray(Photo, 0, Photo.Length));
            }

            Notification = builder.Build();
            if (HasAlert == true)
            {
                managerHighPriority.Notify(messageId, Notification);
            }
            else
            {
                managerLowPriority.Notify(messageId, Notification);
            }

            messageId++;

            return messageId;
        }

        public void ReceiveNotification(string title, string message)
        {
            var args = new NotificationEventArgs()
            {
                Title = title,
                Message = message,
            };
            NotificationReceived?.Invoke(null, args);
        }

        /// <summary>
        /// Fills both manager fields from the notification service and, on API 26+, registers both
        /// channels; below 26 there are no channels and only the fields are set. Setting
        /// channelInitialized makes later calls on this instance skip this step.
        /// </summary>
        void CreateNotificationChannel()
        {
            managerHighPriority = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);
            managerLowPriority = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);

            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                var HighPriorityChannelName = new Java.Lang.String("HighPriority");
                var HighPriorityChannel = new Android.App.NotificationChannel("HighPriority", HighPriorityChannelName, Android.App.NotificationImportance.High)
                {
                    Description = "HighPriority"
                };

                managerHighPriority.CreateNotificationChannel(HighPriorityChannel);
            }

            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                var LowPriorityChannelName = new Java.Lang.String("LowPriority");
                var LowPriorityChannel = new Android.App.NotificationChannel("LowPriority", LowPriorityChannelName, Android.App.NotificationImportance.Low)
                {
                    Description = "LowPriority"
                };

                managerLowPriority.CreateNotificationChannel(LowPriorityChannel);
            }
            channelInitialized = true;
        }
    }
}
