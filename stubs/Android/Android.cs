// Stand-in for the Android OS APIs the app calls (android.app, android.content, android.os,
// android.util, android.net, android.graphics, android.webkit). Each member does the device's plain
// work against the device folder and the app's manifest; not the real Android runtime.
using DeviceStandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Prints the line and returns 0, unlike Android's Log.e, which returns the number of bytes
        /// written.
        /// </summary>
        public static int Error(string tag, string msg)
        {
            Phone.Print($"LOG E/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.ApiLevel;
        }
    }

    public class Bundle : Java.Lang.Object { }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string path = Path.Combine(Phone.DataFolder, "storage", "emulated", "0", type);
            // Makes the folder, unlike Android, where the returned directory may not exist yet and
            // the caller must create it.
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000,
    }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo
    {
        public string VersionName { get; init; }
        public int VersionCode { get; init; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // A package other than the app's throws InvalidOperationException here, unlike
            // Android's PackageManager.NameNotFoundException, and the flags are ignored.
            if (packageName != Phone.PackageName) throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { VersionName = Phone.VersionName, VersionCode = Phone.VersionCode };
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app package's assets: MAUI puts Resources/Raw there.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Phone.RawFolder, fileName));
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public string PackageName => Phone.PackageName;
        public Android.Content.PM.PackageManager PackageManager { get; } = new();
        public Android.Content.Res.AssetManager Assets { get; } = new();

        /// <summary>
        /// Only the notification service is known here, so any other name gives null, where Android
        /// returns that system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? Phone.NotificationManager : null;

        public Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            Phone.GrantedPermissions().Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action) { Action = action; }

        public string Action { get; }
        public Type Component { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, string> Extras { get; } = new();

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        Uri(string uri, string path) : base(uri) { Path = path; }

        /// <summary>The file on the device that the URI stands for.</summary>
        public string Path { get; }

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
        internal static Uri Content(string uri, string path) => new Uri(uri, path);
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int length) : base($"Bitmap({length} bytes)") { }
    }

    public static class BitmapFactory
    {
        static readonly byte[][] Signatures = { new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new byte[] { 0xFF, 0xD8, 0xFF }, "GIF8"u8.ToArray(), "BM"u8.ToArray() };

        /// <summary>Null for bytes that are no PNG, JPEG, GIF or BMP image, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) =>
            Signatures.Any(s => length >= s.Length && data.AsSpan(offset, s.Length).SequenceEqual(s)) ? new Bitmap(length) : null;
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap
    {
        public static MimeTypeMap Singleton { get; } = new();

        static readonly Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase)
        {
            ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["html"] = "text/html", ["png"] = "image/png",
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["doc"] = "application/msword", ["csv"] = "text/csv",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        };

        /// <summary>
        /// An extension outside this short table gives null, though Android knows many more types.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) => Types.GetValueOrDefault(extension);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    /// <summary>A web view that "loads" its HTML or URL at once and reports a content height from its lines.</summary>
    public class WebView : Java.Lang.Object
    {
        WebViewClient client;
        public string Content { get; private set; }
        public int ContentHeight { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void Load(string content, string url)
        {
            Content = content;
            ContentHeight = string.IsNullOrEmpty(content) ? 0 : 20 * (1 + content.Count(c => c == '\n') + content.Length / 60);
            client?.OnPageFinished(this, url);
        }
    }
}
