/*
 * Looks up this app's package info from the package manager on every call, with nothing cached,
 * and returns either its version name string or its integer version code.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace CollegeLiveApp.PartialMethods
{
    public class AppVersion
    {
        public string GetVersion()
        {
            Context Context = Android.App.Application.Context;
            PackageInfo PackageInfo = Context.PackageManager.GetPackageInfo(Context.PackageName, 0);
            return PackageInfo.VersionName;
        }

        public int GetBuild()
        {
            Context Context = Android.App.Application.Context;
            PackageInfo PackageInfo = Context.PackageManager.GetPackageInfo(Context.PackageName, 0);
            return PackageInfo.VersionCode;
        }
    }
}
