using QuabeVik.Core.Services;

namespace QuabeVik.Droid.Services
{
    /// <summary>
    /// A barcode scanner built into the Android device, tied to the activity's resume and pause.
    /// </summary>
    public interface IAndroidHostBarcodeScanner : IHostBarcodeScanner
    {
        bool IsAvailable { get; }

        void OnResume();

        void OnPause();
    }
}
