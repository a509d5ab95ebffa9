/*
 * Drives a barcode decoder service through broadcast intents and turns its decode broadcasts into
 * BarcodeScanned events. The scanner counts as available when the decoder's package is installed.
 * Start and Stop each send one broadcast, and do nothing while IsEnabled is false. OnResume
 * registers the nested receiver and OnPause unregisters it, so events arrive only between those
 * two calls. The receiver passes each matching broadcast to the owning scanner, which raises the
 * event.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using TechnologySolutions.Rfid.AsciiProtocol;
using Device = TechnologySolutions.Rfid.AsciiProtocol.Device;
using QuabeVik.Droid.Services;

namespace QuabeVik.Droid
{
	public class DatalogicBarcodeScanner : AndroidScannerBase, IAndroidHostBarcodeScanner
	{
		/// <summary>
		/// The actions and extra keys below must match what the decoder service sends and listens
		/// for; the nested receiver reads them through its parent's private static members.
		/// </summary>
		private static string DATAWEDGE_PACKAGE_NAME = "com.datalogic.scan";
		private static string DATAWEDGE_CATEGORY = "com.datalogic.decodewedge.decode_category";
		private static string ACTION_START_SCANNING = "com.datalogic.decode.action.START_DECODE";
		private static string ACTION_STOP_SCANNING = "com.datalogic.decode.action.STOP_DECODE";
		private static string ACTION_BARCODE_DATA = "com.datalogic.decodewedge.decode_action";
		private static string EXTRA_DATA = "com.datalogic.decode.intentwedge.barcode_string";
		private static string EXTRA_TYPE = "com.datalogic.decode.intentwedge.barcode_type";

		private IList<ResolveInfo> intentResolveInfo;

		public bool IsAvailable
		{
			get
			{
				PackageManager packageManager = context.PackageManager;
				return IsPackageAvailable(DATAWEDGE_PACKAGE_NAME, packageManager);
			}
		}

		public event EventHandler<BarcodeEventArgs> BarcodeScanned;
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Returns false and sends nothing while disabled. Otherwise the start broadcast goes out
		/// with no target package, and true means only that it was sent.
		/// </summary>
		public bool Start()
		{
			if (!IsEnabled)
			{
				return false;
			}
			context.SendBroadcast(new Intent(ACTION_START_SCANNING));
			return true;
		}

		public bool Stop()
		{
			if (!IsEnabled)
			{
				return false;
			}
			context.SendBroadcast(new Intent(ACTION_STOP_SCANNING));
			return true;
		}

		public void OnResume()
		{
            IntentFilter intentFilter = new IntentFilter();
            intentFilter.AddCategory(DATAWEDGE_CATEGORY);
            intentFilter.AddAction(ACTION_BARCODE_DATA);
			context.RegisterReceiver(barcodeDataReceiver, intentFilter);
		}

		/// <summary>
		/// Must follow a matching OnResume, because Android throws when asked to unregister a
		/// receiver that is not registered.
		/// </summary>
		public void OnPause()
		{
			context.UnregisterReceiver(barcodeDataReceiver);
		}

		public DatalogicBarcodeScanner(Context context)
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
			private DatalogicBarcodeScanner parent;

			public BarcodeReceiver(DatalogicBarcodeScanner parent)
			{
				this.parent = parent;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				if (DatalogicBarcodeScanner.ACTION_BARCODE_DATA.Equals(intent.Action))
				{
					string dataString = intent.GetStringExtra(DatalogicBarcodeScanner.EXTRA_DATA);
					string dataType = intent.GetStringExtra(DatalogicBarcodeScanner.EXTRA_TYPE);
					// The timestamp is the local time at which the broadcast is received, not a
					// value taken from the intent.
					BarcodeEventArgs e = new BarcodeEventArgs(dataString, DateTime.Now);
					parent.OnBarcodeReceived(e);
				}
			}
		}
	}
}
