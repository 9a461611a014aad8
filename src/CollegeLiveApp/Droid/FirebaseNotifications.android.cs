/*
 * Receives Firebase Cloud Messaging callbacks as an Android service and turns them into local
 * notifications and token updates. OnMessageReceived shows a high-priority notification only when
 * the user is logged in and the message has a notification part. OnNewToken hands the token to
 * FirebaseTokenChanged, which sends the old and new tokens to the web API when logged in and then
 * stores the new token locally either way. The remaining static helpers post a notification
 * directly or store the current token.
 */
using Android.App;
using Android.OS;
using Firebase.Installations;

namespace CollegeLiveApp.Droid
{
    /// <summary>
    /// Exported = false keeps other apps from starting the service; the MESSAGING_EVENT filter is
    /// how Firebase delivers messages to it.
    /// </summary>
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class AndroidFirebaseMessaging : Firebase.Messaging.FirebaseMessagingService
    {
        // The override can't return a Task, so it is async void and exceptions from
        // FirebaseTokenChanged do not reach the caller.
        public override async void OnNewToken(string token)
        {
            await FirebaseTokenChanged(token);
        }
        public override void OnMessageReceived(Firebase.Messaging.RemoteMessage remoteMessage)
        {
            // Every received message is written to Fatal.log, replacing any crash report there; a
            // data-only message has no notification part, GetNotification returns null and
            // nothing is shown.
            MainActivity.LogUnhandledException(new Exception("Title: " + remoteMessage.GetNotification()?.Title + ", Body: " + remoteMessage.GetNotification()?.Body));

            // The override is synchronous, so the async login check runs on the thread pool and
            // this thread blocks until it finishes.
            var task = System.Threading.Tasks.Task.Run(async () => { return await SELDEVEX.CodeLibrary.IsLoggedIn(); });
            task.Wait();
            bool LoggedIn = task.Result;
            if (LoggedIn == true && remoteMessage.GetNotification() != null)
            {
                string Title = remoteMessage.GetNotification().Title!;
                string Body = remoteMessage.GetNotification().Body!;

                CollegeLiveApp.Droid.AndroidNotificationManager notificationManager = new CollegeLiveApp.Droid.AndroidNotificationManager();
                notificationManager.CreateNotification(Title, Body, null, null, true);
            }
            base.OnMessageReceived(remoteMessage);
        }

        public static async Task<bool> FirebaseTokenChanged(string token)
        {
            if (await SELDEVEX.CodeLibrary.IsLoggedIn() == true)
            {
                SELDEVEX.Firebase FirebaseToken = new()
                {
                    OldFirebaseToken = await SELDEVEX.SecureStorageHelper.GetFirebaseToken(),
                    NewFirebaseToken = token
                };

                HttpResponseMessage ResponseMessage = await SELDEVEX.WebAPIRequestHelper.PostRequestAsync("NotificationLive", "UpdateFirebaseToken", FirebaseToken, false);
                // Success clears any stored problem message; any other status stores one asking
                // the user to log out and back in.
                if (ResponseMessage.IsSuccessStatusCode == true)
                {
                    //Clear Problem
                    SELDEVEX.SecureStorageHelper.SetPermanentProblem(string.Empty);
                }
                else
                {
                    //Make problem unusable until reset
                    SELDEVEX.SecureStorageHelper.SetPermanentProblem("A problem has occurred which may prevent you from receiving push notifications to this device. Please logout of the App and then Log back in again.");
                }
            }

            // Stored whether or not the user is logged in or the post succeeded, so the next
            // change sends this token as the old one.
            SELDEVEX.SecureStorageHelper.SetFirebaseToken(token);

            return true;
        }

        // Posts a high-priority notification with an optional large-icon photo and no file to
        // open.
        public static void SendNotification(string Title, string Text, byte[]? Photo)
        {
            CollegeLiveApp.Droid.AndroidNotificationManager notificationManager = new CollegeLiveApp.Droid.AndroidNotificationManager();
            notificationManager.CreateNotification(Title, Text, Photo, null, true);
        }

        //Save firebase token to secure storage
        public static void StoreCurrentoken()
        {
            // Any exception from reading the token, e.g. from a task that has not completed, is
            // swallowed and leaves the stored token unchanged.
            try
            {
                // Retrieve the current token.
                SELDEVEX.SecureStorageHelper.SetFirebaseToken(Firebase.Messaging.FirebaseMessaging.Instance.GetToken().GetResult(Java.Lang.Class.FromType(typeof(InstallationTokenResult))).ToString());
            }
            catch { }
        }
    }
}
