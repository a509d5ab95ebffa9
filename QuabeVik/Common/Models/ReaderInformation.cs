/*
 * Holds the connected reader's facts as bindable properties. Every setter goes through MvvmLight's
 * Set, which raises PropertyChanged only when the value actually changes.
 */
using GalaSoft.MvvmLight;

namespace Common.Models
{
    /// <summary>
    /// Facts about the connected reader; every value is cleared when the reader disconnects.
    /// </summary>
    public class ReaderInformation : ObservableObject
    {
        private bool isConnected;
        private string serialNumber;
        private bool hasScanner;
        /// <summary>
        /// The carrier power range is in whatever units the reader reports.
        /// ReaderInformationProvider resets both bounds to 0 on disconnection.
        /// </summary>
        private int minimumCarrierPower;
        private int maximumCarrierPower;

        public bool IsConnected
        {
            get { return isConnected; }
            set { Set(ref isConnected, value); }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            set { Set(ref serialNumber, value); }
        }

        public bool HasScanner
        {
            get { return hasScanner; }
            set { Set(ref hasScanner, value); }
        }

        public int MinimumCarrierPower
        {
            get { return minimumCarrierPower; }
            set { Set(ref minimumCarrierPower, value); }
        }

        public int MaximumCarrierPower
        {
            get { return maximumCarrierPower; }
            set { Set(ref maximumCarrierPower, value); }
        }
    }
}
