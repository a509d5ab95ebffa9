using System;
using TechnologySolutions.Rfid.AsciiProtocol;

namespace QuabeVik.Core.Services
{
    /// <summary>
    /// A barcode scanner that the trigger starts and stops; scans arrive only while enabled.
    /// </summary>
    public interface IBarcodeScanner
    {
        bool IsEnabled { get; set; }
        event EventHandler<BarcodeEventArgs> BarcodeScanned;
        bool Start();
        bool Stop();
    }

    /// <summary>
    /// The host device's own scanner, used instead of the reader's when one is found.
    /// </summary>
    public interface IHostBarcodeScanner : IBarcodeScanner
    {
    }

    public interface IMonitorBarcode
    {
    }

    public interface IAppVersion
    {
        string GetVersion();
        string GetBuild();
    }

    public interface IReaderInstaller
    {
        event EventHandler<ReaderInstallerEventArgs> ReaderInstalled;
    }
}
