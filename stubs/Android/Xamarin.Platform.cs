// Stand-in for the Xamarin.Forms Android platform (Forms.Init, FormsAppCompatActivity) and Xamarin.Essentials' Android Platform class.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using QuabeVik.Stubs.Host;
using Xamarin.Forms.Internals;
using AppCompat = Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat.Application;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // Must run before the Forms Application is constructed: Application and DependencyService need these.
        public static void Init(Context activity, Bundle bundle)
        {
            // Only these services are set here, while Forms' own Init also registers the Android
            // renderers and effects.
            Device.PlatformServices = new HostPlatformServices(AndroidHost.Current);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Application application;
        private bool started;

        /// <summary>
        /// These values are only stored here, and nothing inflates a toolbar or tab layout from
        /// them as the real activity does.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            AndroidHost.Current.Attach(application);
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            if (!started)
            {
                started = true;
                application.SendStart();
                AndroidHost.Current.ShowFirstPage();
                return;
            }
            application.SendResume();
            if (AppCompat.GetSendAppearingEventOnResume(application))
            {
                application.MainPage?.SendAppearing();
            }
        }

        protected internal override void OnPause()
        {
            if (AppCompat.GetSendDisappearingEventOnPause(application))
            {
                application.MainPage?.SendDisappearing();
            }
            application.SendSleep();
            base.OnPause();
        }
    }
}

namespace Xamarin.Essentials
{
    // Essentials' own APIs are the netstandard reference build here (they throw), so nothing is kept from the activity.
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
