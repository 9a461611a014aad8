/*
 * Downloads a file from the web API, saves it to a local folder, posts a silent notification that
 * opens it, and reports the outcome through OnFileDownloaded. The folder is the app data directory
 * above API 29 and the public Downloads folder otherwise. The file name comes from the response's
 * Content-Disposition header and is checked so that the saved file sits directly in that folder.
 */
using Android.OS;
using Android.Webkit;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Java.IO;
using System.ComponentModel;
using static Android.OS.Environment;

namespace CollegeLiveApp.PartialMethods
{
    public class Downloader
    {
        /// <summary>
        /// Raised with true after a saved download and with false after any caught failure; it is
        /// not raised when the permission check returns false.
        /// </summary>
        public event EventHandler<DownloadEventArgs>? OnFileDownloaded;

        public async Task<bool> DownloadFile(string Controller, string Method, List<KeyValuePair<string, string>>? URLParameters)
        {
            string absolutePathDownload = string.Empty;
            // The folder is chosen before the try, so a failure here is not caught below.
            if ((int)Build.VERSION.SdkInt > 29)
            {
                absolutePathDownload = FileSystem.AppDataDirectory;
            }
            else
            {
                Java.IO.File File = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                absolutePathDownload = File.AbsolutePath;
            }

            try
            {
                if (!CheckStoragePermissions())
                {
                    return false;
                }

                HttpResponseMessage Response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync(Controller, Method, URLParameters, true);
                byte[] Content = await Response.Content.ReadAsByteArrayAsync();
                // Quotes are trimmed and GetFileName drops any directory part; a missing header or
                // file name throws NullReferenceException, which the catch handles.
                string FileName = System.IO.Path.GetFileName(Response.Content.Headers.ContentDisposition!.FileName!.Trim('"'));

                string DestinationFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(absolutePathDownload, FileName));
                string DestinationFolder = System.IO.Path.GetFullPath(absolutePathDownload).TrimEnd(System.IO.Path.DirectorySeparatorChar);
                // Rejects empty names and any name that, once normalized, doesn't land directly in
                // the folder. E.g. "..": GetFileName keeps it, Combine gives folder/..,
                // GetFullPath resolves this to the parent, and the directory check fails.
                if (string.IsNullOrWhiteSpace(FileName) || !string.Equals(System.IO.Path.GetDirectoryName(DestinationFile), DestinationFolder, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException("Invalid file name: " + FileName);
                }
                // WriteAllBytes overwrites an existing file with the same name.
                System.IO.File.WriteAllBytes(DestinationFile, Content);

                CollegeLiveApp.Droid.AndroidNotificationManager notificationManager = new CollegeLiveApp.Droid.AndroidNotificationManager();
                // FilePath makes a tap on the notification open the saved file; HasAlert false
                // posts it on the low-priority channel.
                notificationManager.CreateNotification("New File Download", @"Click to view " + FileName, null, DestinationFile, false);
                if (OnFileDownloaded is not null)
                {
                    OnFileDownloaded!(this, new DownloadEventArgs(true));
                }
            }
            catch (Exception Ex)
            {
                // On failure the error is logged, subscribers are told and the method returns false,
                // as it does when permissions are refused.
                MainActivity.LogUnhandledException(Ex);
                if (OnFileDownloaded is not null)
                {
                    OnFileDownloaded!(this, new DownloadEventArgs(false));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true on every API level.
        /// </summary>
        public bool CheckStoragePermissions()
        {
            //Permissions not requried in API 33+
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// Raises OnFileDownloaded with false when e.Error is set, otherwise with true.
        /// </summary>
        void Completed(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error is not null)
            {
                if (OnFileDownloaded is not null)
                {
                    OnFileDownloaded!(this, new DownloadEventArgs(false));
                }
            }
            else
            {
                if (OnFileDownloaded is not null)
                {
                    OnFileDownloaded!(this, new DownloadEventArgs(true));
                }
            }
        }
    }
}
