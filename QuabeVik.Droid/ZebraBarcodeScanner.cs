/*
 * Drives a host scanner through broadcast intents. Start and Stop send a soft trigger to the
 * scanner package, but only while IsEnabled is true. Between OnResume and OnPause, the same
 * receiver listens for the profile's barcode action and raises BarcodeScanned with the data extra
 * and the time of receipt. The five strings are fixed per vendor: the public constructor uses
 * Zebra's names, and MotorolaBarcodeScanner passes its own names through the protected
 * constructor.
 */
using System;
using Android.Content;
using TechnologySolutions.Rfid.AsciiProtocol;
using QuabeVik.Droid.Services;

namespace QuabeVik.Droid
{
    /// <summary>
    /// Zebra scanner driven by DataWedge broadcast intents: the soft trigger starts and stops a scan, and the DataWedge
    /// profile's intent output sends each barcode with its barcode action.
    /// </summary>
    public class ZebraBarcodeScanner : AndroidScannerBase, IAndroidHostBarcodeScanner
    {
        private readonly string packageName;
        private readonly string apiAction;
        private readonly string softScanTriggerExtra;
        private readonly string barcodeAction;
        private readonly string dataExtra;

        public ZebraBarcodeScanner(Context context)
            : this(context, "com.symbol.datawedge", "com.symbol.datawedge.api.ACTION", "com.symbol.datawedge.api.SOFT_SCAN_TRIGGER",
                  "com.quabevik.scanscanwrite.ZEBRA_BARCODE", "com.symbol.datawedge.data_string")
        {
        }

        /// <summary>
        /// The DataWedge package, its API action and soft trigger extra, and the profile's barcode action and data extra.
        /// </summary>
        protected ZebraBarcodeScanner(Context context, string packageName, string apiAction, string softScanTriggerExtra, string barcodeAction, string dataExtra)
            : base(context)
        {
            this.packageName = packageName;
            this.apiAction = apiAction;
            this.softScanTriggerExtra = softScanTriggerExtra;
            this.barcodeAction = barcodeAction;
            this.dataExtra = dataExtra;
            // One receiver is created here and reused, so OnPause unregisters the same instance
            // that OnResume registered.
            barcodeDataReceiver = new BarcodeReceiver(this);
        }

        /// <summary>
        /// Asks the package manager on every read, so it reflects installs and removals made while
        /// the app runs.
        /// </summary>
        public bool IsAvailable => IsPackageAvailable(packageName, context.PackageManager);

        public event EventHandler<BarcodeEventArgs> BarcodeScanned;
        public bool IsEnabled { get; set; }

        public bool Start() => SoftTrigger("START_SCANNING");

        public bool Stop() => SoftTrigger("STOP_SCANNING");

        /// <summary>
        /// Returns false without sending anything when the scanner is disabled. A true result means
        /// only that the broadcast was sent, not that a barcode was read.
        /// </summary>
        private bool SoftTrigger(string state)
        {
            if (!IsEnabled)
            {
                return false;
            }
            // SetPackage limits delivery to the scanner package, so other apps listening for the
            // same action do not receive it.
            context.SendBroadcast(new Intent(apiAction)
                .SetPackage(packageName)
                .PutExtra(softScanTriggerExtra, state));
            return true;
        }

        public void OnResume()
        {
            context.RegisterReceiver(barcodeDataReceiver, new IntentFilter(barcodeAction));
        }

        public void OnPause()
        {
            context.UnregisterReceiver(barcodeDataReceiver);
        }

        public class BarcodeReceiver : BroadcastReceiver
        {
            private ZebraBarcodeScanner parent;

            public BarcodeReceiver(ZebraBarcodeScanner parent)
            {
                this.parent = parent;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (parent.barcodeAction.Equals(intent.Action))
                {
                    // GetStringExtra gives null when the data extra is missing. DateTime.Now is
                    // the local time the broadcast arrived, which can differ from the moment of
                    // the scan.
                    parent.BarcodeScanned?.Invoke(parent, new BarcodeEventArgs(intent.GetStringExtra(parent.dataExtra), DateTime.Now));
                }
            }
        }
    }
}
