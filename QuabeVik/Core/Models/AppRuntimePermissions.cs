/*
 * Observable flag for whether Bluetooth use is permitted, starting as allowed; Set raises change
 * notification only when the value differs.
 */
using GalaSoft.MvvmLight;

namespace QuabeVik.Core.Models
{
    public class AppRuntimePermissions : ObservableObject
    {
        private bool isBluetoothAllowed = true;

        public bool IsBluetoothAllowed
        {
            get { return this.isBluetoothAllowed; }
            set { this.Set(ref isBluetoothAllowed, value); }
        }
    }
}
