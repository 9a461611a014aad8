// Stand-in for android.app: the application and activity bases, the manifest attributes, and a
// notification manager that keeps what is posted and shows it on the device's screen. Not the real
// Android runtime.
using Android.Content;
using DeviceStandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        /// <summary>The running application's context; set when the device creates the application.</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
    }

    public class Service : Context { }

    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        /// <summary>Grants each permission the app's manifest declares and keeps the answer, as the user's "Allow".</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Each declared permission is granted at once, with no dialog and no
            // OnRequestPermissionsResult callback, and requestCode is ignored. Android instead
            // asks the user and reports the answers to the activity later.
            foreach (string permission in permissions)
            {
                bool granted = Phone.Manifest.DeclaresPermission(permission);
                if (granted) Phone.GrantPermission(permission);
                Phone.Print($"PERMISSION {permission}: {(granted ? "granted" : "denied")}");
            }
        }
    }

    public enum NotificationImportance { Low = 2, High = 4 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private init; }
        public int RequestCode { get; private init; }
        public PendingIntentFlags Flags { get; private init; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The check goes by the device's API level and accepts only Immutable. Android goes by
            // the app's target SDK and also accepts FLAG_MUTABLE.
            if (Phone.ApiLevel >= 31 && (flags & PendingIntentFlags.Immutable) == 0)
                throw new ArgumentException("Targeting S+ requires FLAG_IMMUTABLE or FLAG_MUTABLE");
            return new PendingIntent { Intent = intent, RequestCode = requestCode, Flags = flags };
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; init; }
        public string Title { get; init; }
        public string Text { get; init; }
        public int SmallIcon { get; init; }
        public Android.Graphics.Bitmap LargeIcon { get; init; }
        public bool AutoCancel { get; init; }
        public PendingIntent ContentIntent { get; init; }
        public int Defaults { get; init; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id; Name = name.ToString(); Importance = importance;
        }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>Keeps channels and posted notifications; a later post with the same id replaces the earlier.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new();
        public List<(int Id, Notification Notification)> Posted { get; } = new();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification)
        {
            if (Phone.ApiLevel >= 33 && !Phone.GrantedPermissions().Contains(Android.Manifest.Permission.PostNotifications))
            {
                Phone.Print($"NOTIFICATION {id} not shown: {Android.Manifest.Permission.PostNotifications} not granted");
                return;
            }
            if (Phone.ApiLevel >= 26 && !Channels.ContainsKey(notification.ChannelId ?? ""))
            {
                Phone.Print($"NOTIFICATION {id} not shown: no channel {notification.ChannelId}");
                return;
            }
            Posted.RemoveAll(p => p.Id == id);
            Posted.Add((id, notification));
            Phone.Print($"NOTIFICATION {id} [{notification.ChannelId}] {notification.Title}: {notification.Text}");
        }
    }
}
