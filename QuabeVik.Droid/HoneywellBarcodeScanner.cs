/*
 * Controls a data-collection service over broadcast intents and raises BarcodeScanned for each
 * barcode it delivers. IsAvailable probes for the service in three ways. OnResume registers the
 * nested receiver and then claims the scanner, asking the service to broadcast results under the
 * action that receiver listens for; OnPause undoes both. Start and Stop send scan-control
 * broadcasts aimed at the service's package, and do nothing while IsEnabled is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Java.Util;
using TechnologySolutions.Rfid.AsciiProtocol;
using Device = TechnologySolutions.Rfid.AsciiProtocol.Device;
using QuabeVik.Droid.Services;

namespace QuabeVik.Droid
{
	internal class HoneywellBarcodeScanner : AndroidScannerBase, IAndroidHostBarcodeScanner
	{
		private static string DATAWEDGE_PACKAGE_NAME = "com.intermec.datacollectionservice";
		private static string ACTION_BARCODE_DATA = "com.cynenia.action.BARCODE_DATA";
		private static string ACTION_CLAIM_SCANNER = "com.honeywell.aidc.action.ACTION_CLAIM_SCANNER";
		private static string ACTION_RELEASE_SCANNER = "com.honeywell.aidc.action.ACTION_RELEASE_SCANNER";
		private static string ACTION_CONTROL_SCANNER = "com.honeywell.aidc.action.ACTION_CONTROL_SCANNER";
		private static string EXTRA_PROPERTIES = "com.honeywell.aidc.extra.EXTRA_PROPERTIES";
		private static string EXTRA_SCAN = "com.honeywell.aidc.extra.EXTRA_SCAN";

		private IList<ResolveInfo> intentResolveInfo;

		class KnownDeviceDescription
		{
			public string Manufacturer { get; set; }
			public string Model { get; set; }
		}

		/// <summary>
		/// Devices listed here count as available even when neither the receiver query nor the
		/// package check succeeds. Entries are compared by exact, case-sensitive string equality.
		/// </summary>
		private static List<KnownDeviceDescription> whitelist = new List<KnownDeviceDescription>
		{
			new KnownDeviceDescription
			{
				Manufacturer = "Honeywell",
				Model = "CT45"
			}
		};

		public bool IsAvailable
		{
			get
			{
				// The receiver query runs once and its result is cached, even when it is empty.
				// Later calls reuse that result, and only the package and device checks are
				// evaluated again.
				if (intentResolveInfo == null)
				{
					intentResolveInfo = context.PackageManager.QueryBroadcastReceivers(new Intent(ACTION_CLAIM_SCANNER), 0);
				}
				if (intentResolveInfo.Count > 0)
				{
					return true;
				}
				PackageManager packageManager = context.PackageManager;
				if (IsPackageAvailable(DATAWEDGE_PACKAGE_NAME, packageManager))
				{
					return true;
				}
				// Null build properties become empty strings, so they never match an entry. A
				// manufacturer and model equal to an entry's strings match; the same model with
				// different letter case does not.
				string Manufacturer = Build.Manufacturer ?? "";
				string Model = Build.Model ?? "";
				return whitelist.Where(device => (device.Manufacturer == Manufacturer && device.Model == Model)).FirstOrDefault() != null;
			}
		}

		public event EventHandler<BarcodeEventArgs> BarcodeScanned;
		public bool IsEnabled { get; set; }

		public bool Start()
		{
			if (!IsEnabled)
			{
				return false;
			}
			// Start sends EXTRA_SCAN true and Stop sends false, in both cases only to the
			// service's package.
			context.SendBroadcast(new Intent(ACTION_CONTROL_SCANNER)
				.SetPackage(DATAWEDGE_PACKAGE_NAME)
				.PutExtra(EXTRA_SCAN, true));
			return true;
		}

		public bool Stop()
		{
			if (!IsEnabled)
			{
				return false;
			}
			context.SendBroadcast(new Intent(ACTION_CONTROL_SCANNER)
				.SetPackage(DATAWEDGE_PACKAGE_NAME)
				.PutExtra(EXTRA_SCAN, false));
			return true;
		}

		public void OnResume()
		{
			// Because the receiver is registered before the claim, it is already listening when
			// the service starts delivering results.
			context.RegisterReceiver(barcodeDataReceiver, new IntentFilter(ACTION_BARCODE_DATA));
			ClaimScanner();
		}

		public void OnPause()
		{
			context.UnregisterReceiver(barcodeDataReceiver);
			ReleaseScanner();
		}

		private void ClaimScanner()
		{
			var properties = new Bundle();
			// These properties make the service deliver results as broadcasts with
			// ACTION_BARCODE_DATA. If that action differed from the receiver's filter, no scans
			// would reach OnReceive.
			properties.PutBoolean("DPR_DATA_INTENT", true);
			properties.PutString("DPR_DATA_INTENT_ACTION", ACTION_BARCODE_DATA);
			context.SendBroadcast(new Intent(ACTION_CLAIM_SCANNER)
				.SetPackage(DATAWEDGE_PACKAGE_NAME)
				.PutExtra(EXTRA_PROPERTIES, properties));
		}

		private void ReleaseScanner()
		{
			context.SendBroadcast(new Intent(ACTION_RELEASE_SCANNER)
				.SetPackage(DATAWEDGE_PACKAGE_NAME));
		}

		public HoneywellBarcodeScanner(Context context)
			: base(context)
		{
			barcodeDataReceiver = new BarcodeReceiver(this);
		}

		protected virtual void OnBarcodeReceived(BarcodeEventArgs e)
		{
			this.BarcodeScanned?.Invoke(this, e);
		}

		public class BarcodeReceiver : BroadcastReceiver
		{
			private HoneywellBarcodeScanner parent;

			public BarcodeReceiver(HoneywellBarcodeScanner parent)
			{
				this.parent = parent;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				if (HoneywellBarcodeScanner.ACTION_BARCODE_DATA.Equals(intent.Action))
				{
					string dataString = intent.GetStringExtra("data");
					string timestampString = intent.GetStringExtra("timestamp");
                    // The event is stamped with the local time at which the broadcast is received.
                    BarcodeEventArgs e = new BarcodeEventArgs(dataString, DateTime.Now);
					parent.OnBarcodeReceived(e);
				}
			}
		}
	}
}
