// Stand-in for the AndroidX classes the app calls: NotificationCompat.Builder and FileProvider,
// which resolves an authority only when the app's manifest declares it. Not the real AndroidX.
using Android.App;
using Android.Content;
using DeviceStandIn;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly string channelId;
            string title, text;
            int smallIcon, defaults;
            bool autoCancel;
            PendingIntent contentIntent;
            Android.Graphics.Bitmap largeIcon;

            public Builder(Context context, string channelId) { this.channelId = channelId; }

            public Builder SetAutoCancel(bool value) { autoCancel = value; return this; }
            public Builder SetContentIntent(PendingIntent value) { contentIntent = value; return this; }
            public Builder SetContentTitle(string value) { title = value; return this; }
            public Builder SetContentText(string value) { text = value; return this; }
            public Builder SetSmallIcon(int value) { smallIcon = value; return this; }
            public Builder SetDefaults(int value) { defaults = value; return this; }
            /// <summary>
            /// The URI is dropped and only the Sound default bit is cleared, unlike AndroidX, which
            /// keeps the URI as the notification's sound.
            /// </summary>
            public Builder SetSound(Android.Net.Uri value) { defaults &= ~(int)NotificationDefaults.Sound; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap value) { largeIcon = value; return this; }

            public Notification Build() => new()
            {
                ChannelId = channelId, Title = title, Text = text, SmallIcon = smallIcon, Defaults = defaults,
                AutoCancel = autoCancel, ContentIntent = contentIntent, LargeIcon = largeIcon,
            };
        }
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        /// <summary>content://authority/name/relative-path for a file under one of the provider's declared paths.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            foreach (var (name, root) in Phone.Manifest.FileProviderPaths(authority))
            {
                string relative = Path.GetRelativePath(root, file.AbsolutePath);
                if (!relative.StartsWith("..") && !Path.IsPathRooted(relative))
                    return Android.Net.Uri.Content($"content://{authority}/{name}/{relative.Replace('\\', '/')}", file.AbsolutePath);
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}
