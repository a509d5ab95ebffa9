/*
 * Tells listeners a reader may have been plugged in by cable. A broadcast receiver for the USB
 * device attached action is registered only between OnResume and OnPause. Each attach raises
 * ReaderInstalled with true. The receiver does not look at which device was attached, so any USB
 * device counts. The two calls must be made in pairs, because Android throws when a receiver that
 * is not registered is unregistered.
 */
using System;
using Android.App;
using Android.Content;
using QuabeVik.Core.Services;
using QuabeVik.Droid.Services;

namespace QuabeVik.Droid
{
    /// <summary>
    /// Raises ReaderInstalled when a USB device (a reader plugged in by cable) is attached while the activity is resumed.
    /// </summary>
    public class AndroidReaderInstaller : IAndroidReaderInstaller
    {
        private const string ACTION_USB_DEVICE_ATTACHED = "android.hardware.usb.action.USB_DEVICE_ATTACHED";

        private readonly Activity activity;
        private readonly BroadcastReceiver usbReceiver;

        public AndroidReaderInstaller(Activity activity)
        {
            this.activity = activity;
            usbReceiver = new UsbReceiver(this);
        }

        public event EventHandler<ReaderInstallerEventArgs> ReaderInstalled;

        public void OnResume()
        {
            // Registering on resume and unregistering on pause means attaches that happen while
            // the activity is in the background are missed.
            activity.RegisterReceiver(usbReceiver, new IntentFilter(ACTION_USB_DEVICE_ATTACHED));
        }

        public void OnPause()
        {
            activity.UnregisterReceiver(usbReceiver);
        }

        private class UsbReceiver : BroadcastReceiver
        {
            private readonly AndroidReaderInstaller parent;

            public UsbReceiver(AndroidReaderInstaller parent)
            {
                this.parent = parent;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // The intent is not inspected. The filter has already limited delivery to attach
                // broadcasts.
                parent.ReaderInstalled?.Invoke(parent, new ReaderInstallerEventArgs(true));
            }
        }
    }
}
