// Stand-in for Firebase Cloud Messaging on the device: the messaging service base the app extends,
// a token the device makes once and keeps in its folder, and remote messages the device's user
// pushes. Not the real Firebase SDK.
using DeviceStandIn;

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object result;
        internal Task(Java.Lang.Object result) { this.result = result; }
        public Java.Lang.Object GetResult(Java.Lang.Class exceptionType) => result;
    }
}

namespace Firebase.Installations
{
    public class InstallationTokenResult : Java.Lang.Object { }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new();

        public Android.Gms.Tasks.Task GetToken() => new(new Java.Lang.String(Phone.FirebaseToken()));
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;
        public RemoteMessage(string title, string body) { notification = title == null && body == null ? null : new Notification(title, body); }
        public Notification GetNotification() => notification;

        public class Notification
        {
            internal Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>The generated resource constants' base; the app names no constant through it.</summary>
    public class ResourceConstant { }
}
