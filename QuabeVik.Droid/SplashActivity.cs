using Android.App;
using Android.OS;

namespace QuabeVik.Droid
{
    /// <summary>
    /// The launcher: starts MainActivity and finishes, so MainActivity's start-up runs as a normal activity start.
    /// </summary>
    [Activity(Label = "Scan Scan Write", Icon = "@drawable/ic_tab", Theme = "@style/MainTheme", MainLauncher = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
