// Stand-in for AndroidX.Core (ActivityCompat, ContextCompat): runtime permissions, answered by QuabeVik.Stubs.Host.AndroidHost.
using Android.App;
using Android.Content;
using QuabeVik.Stubs.Host;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
            => AndroidHost.Current.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The context is ignored; grants are tracked for the one app only.
        /// </summary>
        public static int CheckSelfPermission(Context context, string permission) => AndroidHost.Current.CheckPermission(permission);
    }
}
