/*
 * Hosts the Xamarin.Forms app and registers platform services in the SimpleIoc container before
 * loading it. OnCreate picks the first available scanner from four implementations and registers
 * it, possibly as null, along with a reader installer and an app-version service. OnResume and
 * OnPause pass lifecycle changes on to the scanner and installer. On each start on Android 12 and
 * later, it checks the Bluetooth connect and scan permissions and stores the result in the
 * AppRuntimePermissions view model. When either permission is missing, it shows a rationale dialog
 * or requests the permissions.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Xamarin.Forms.Platform.Android;
using GalaSoft.MvvmLight.Ioc;
using QuabeVik.Core.Models;
using Common.Services;
using static Common.ViewModels.Locate;
using QuabeVik.Droid.Services;
using QuabeVik.Core.Services;
using TechnologySolutions.Rfid.AsciiProtocol;

namespace QuabeVik.Droid
{
    // A reminder on App Start processing.   Without the MainLauncher (and a little more code), some of these
    // calls will fail, and when they fail, that's an uncatchable exception, and the app dies before its window
    // has ever been displayed.   IOW nothing visible happens. 
    [Activity(
		Label="Scan Scan Write",
        Icon = "@drawable/ic_tab",
        Theme = "@style/MainTheme",
        MainLauncher = false,
        ConfigurationChanges = ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTask )]
	public class MainActivity : FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
            // These layout resources must be set before base.OnCreate, which uses them to inflate
            // the toolbar and tabs.
            TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			base.OnCreate(bundle);

			Xamarin.Forms.Forms.Init(this, bundle);
			Xamarin.Essentials.Platform.Init(this, bundle);

            // Each candidate is replaced only while the current one is unavailable. The field is
            // assigned only after the final check, so it stays null when no candidate is available
            // or when any probe throws.
            barcodeScanner = null;
			try
            {
                IAndroidHostBarcodeScanner candidateScanner = new HoneywellBarcodeScanner(this);
                if ( !candidateScanner.IsAvailable )
                {
				    candidateScanner = new DatalogicBarcodeScanner(this);
                }
				if ( !candidateScanner.IsAvailable )
				{
					candidateScanner = new ZebraBarcodeScanner(this);
				}
				if ( !candidateScanner.IsAvailable )
				{
					candidateScanner = new MotorolaBarcodeScanner(this);
				}
				if ( candidateScanner.IsAvailable )
				{
					barcodeScanner = candidateScanner;
				}
            }
			catch (Exception)
            {
            }
			// Because registration happens only when nothing is registered yet, a recreated
			// activity leaves the first registration in place. The lambda captures the activity
			// instance whose field it reads.
			if ( !SimpleIoc.Default.IsRegistered<IHostBarcodeScanner>() ) 
			{
				SimpleIoc.Default.Register<IHostBarcodeScanner>(() => barcodeScanner);
			};

			try
            {
                readerInstaller = new AndroidReaderInstaller( this );
                if (!SimpleIoc.Default.IsRegistered<IReaderInstaller>())
                {
                    SimpleIoc.Default.Register<IReaderInstaller>(() => readerInstaller);
                }
            }
            catch (Exception)
            {
				SimpleIoc.Default.Register<IReaderInstaller>(() => null );
            }
			
			if (!SimpleIoc.Default.IsRegistered<IAppVersion>())
            {
                SimpleIoc.Default.Register<IAppVersion>(() => new AppVersion());
            }
			LoadApplication(new App());
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			// One of our requests (see CheckForBluetoothPermission below) might have been turned down.
			// Act accordingly.
			if ( requestCode == bluetoothPermissionsRequestCode )
			{
				// An empty result array, as when the request is cancelled, counts as refused;
				// otherwise every entry must be Granted.
				bool permitted = grantResults.Length > 0;
				// For example, [Granted, Denied] makes permitted false at the second entry, and
				// once it is false it stays false.
				foreach ( Permission grantResult in grantResults )
				{
					permitted = permitted && ( grantResult == Permission.Granted);
				}
				if ( permitted )
				{
					ViewModel<AppRuntimePermissions>().IsBluetoothAllowed = true;
				}
				else
				{
					showBluetoothPermissionDeniedConsequences();
				}

				// Results for this request code are handled only here and are not passed to
				// Xamarin.Essentials or the base class. All other codes are forwarded.
				return;
			}

			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}


		protected override void OnStart()
		{
			base.OnStart();

			// Runs on every start, so a permission granted or revoked in system settings is picked
			// up when the user returns.
			CheckForBluetoothPermission();

		}

		private readonly string[] bluetoothPermissions = {
			Manifest.Permission.BluetoothConnect
			, Manifest.Permission.BluetoothScan
		};
		private readonly int bluetoothPermissionsRequestCode = 1398033474;

		/// <summary>
		/// Counts rationale dialogs shown by this activity instance.
		/// OfferBluetoothPermissionRationale stops offering the dialog once the count reaches 2.
		/// </summary>
		private int showBluetoothPermissionRationaleCount = 0;

		private IAndroidHostBarcodeScanner barcodeScanner;
		private IAndroidReaderInstaller readerInstaller;

		protected override void OnResume()
		{
			base.OnResume();
			// The null-conditional calls cover the cases where no scanner was found or the
			// installer was never created.
			barcodeScanner?.OnResume();
			readerInstaller?.OnResume();
		}

		protected override void OnPause()
		{
			base.OnPause();
			barcodeScanner?.OnPause();
			readerInstaller?.OnPause();
		}

		private void CheckForBluetoothPermission()
		{
			// Below Android 12 these runtime permissions do not exist, so IsBluetoothAllowed is
			// left unchanged.
			if ( Build.VERSION.SdkInt >= BuildVersionCodes.S )
			{
				if ( (Permission)ContextCompat.CheckSelfPermission(this, Manifest.Permission.BluetoothConnect)    == Permission.Denied
				  || (Permission)ContextCompat.CheckSelfPermission(this, Manifest.Permission.BluetoothScan) == Permission.Denied
				)
				{
					ViewModel<AppRuntimePermissions>().IsBluetoothAllowed = false;
					// Only the connect permission decides whether the rationale is shown first.
					// Either way, the eventual request covers both permissions.
					if (ShouldShowRequestPermissionRationale(Manifest.Permission.BluetoothConnect))
					{
						OfferBluetoothPermissionRationale();
					} 
					else
					{
						RequestBluetoothPermissions();
					}
				}
				else
				{
					ViewModel<AppRuntimePermissions>().IsBluetoothAllowed = true;
				}
			}
		}

		private void OfferBluetoothPermissionRationale()
		{
			if ( Build.VERSION.SdkInt < BuildVersionCodes.S )
			{
				return;
			}
			if ( showBluetoothPermissionRationaleCount >= 2 )
			{
				// Just in case something goes radically wrong, we don't want to offer this more than twice.
				return;
			}

			var promptForAcceptance = new Android.App.AlertDialog.Builder(this);
			promptForAcceptance.SetMessage("Permission is required to connect to CYNENIA Readers over Bluetooth")
			                   .SetTitle("Allow Bluetooth (nearby devices)?");
			// Only the positive button goes on to the system request. Cancel closes the dialog and
			// leaves IsBluetoothAllowed false.
			promptForAcceptance.SetPositiveButton("Show Permission Dialog", (sender, args) => { RequestBluetoothPermissions(); });
			promptForAcceptance.SetNeutralButton("Cancel", (sender, args) => { return; });
			// The count is incremented before the dialog is shown, so the cap holds however the
			// dialog is dismissed.
			showBluetoothPermissionRationaleCount++;
			promptForAcceptance.Create().Show();
		}

        private void showBluetoothPermissionDeniedConsequences()
        {
            // The main page shows its Bluetooth warning while this is false.
            ViewModel<AppRuntimePermissions>().IsBluetoothAllowed = false;
        }

        private void RequestBluetoothPermissions()
		{
			// The outcome arrives later in OnRequestPermissionsResult under
			// bluetoothPermissionsRequestCode.
			ActivityCompat.RequestPermissions(this, bluetoothPermissions, bluetoothPermissionsRequestCode);
		}

	}
}
