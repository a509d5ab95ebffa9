using System;
using Android.Content;
using Android.Content.PM;

namespace QuabeVik.Droid
{
    /// <summary>
    /// Common ground of the broadcast-intent host scanners: the context they broadcast through and the receiver for their
    /// decoded barcodes.
    /// </summary>
    public abstract class AndroidScannerBase
    {
        protected Context context;
        protected BroadcastReceiver barcodeDataReceiver;

        protected AndroidScannerBase(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// True when the package is installed on the device.
        /// </summary>
        protected bool IsPackageAvailable(string packageName, PackageManager pm)
        {
            try
            {
                pm.GetPackageInfo(packageName, 0);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }
    }
}
