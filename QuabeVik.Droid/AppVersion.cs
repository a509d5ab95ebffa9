using Android.Content;
using Android.Content.PM;
using QuabeVik.Core.Services;

namespace QuabeVik.Droid
{
    /// <summary>
    /// The app's version name and version code, as the manifest gives them to the package manager.
    /// </summary>
    public class AppVersion : IAppVersion
    {
        public string GetVersion() => PackageInfo().VersionName;

        public string GetBuild() => PackageInfo().LongVersionCode.ToString();

        private static PackageInfo PackageInfo()
        {
            Context context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }
    }
}
