using System;
using Common.Models;
using QuabeVik.Core.Helpers;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Commands;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;

namespace Common.Services
{
    /// <summary>
    /// Hands the connected reader to the commander, reads its facts into <see cref="ReaderInformation"/>,
    /// remembers it as the last connected reader and announces it opened; on disconnection it clears them and
    /// announces it closed.
    /// </summary>
    public class ReaderInformationProvider
    {
        private readonly IAsciiCommander commander;
        private readonly IReaderConnectionManager connectionManager;
        private readonly ReaderInformation information;

        public ReaderInformationProvider(IAsciiCommander commander, IReaderConnectionManager connectionManager, ReaderInformation information)
        {
            this.commander = commander;
            this.connectionManager = connectionManager;
            this.information = information;
            connectionManager.ConnectionStateChanged += ConnectionManager_ConnectionStateChanged;
        }

        private void ConnectionManager_ConnectionStateChanged(object sender, EventArgs e)
        {
            var reader = connectionManager.ConnectedReader;
            if (connectionManager.ConnectionState == ReaderConnectionState.Connected && reader != null)
            {
                commander.Transport = reader.Transport;
                try
                {
                    var version = new VersionInformationCommand();
                    commander.Execute(version);
                    var power = new CarrierPowerRangeCommand();
                    commander.Execute(power);

                    information.SerialNumber = version.SerialNumber;
                    information.HasScanner = version.BarcodeEngineType != null;
                    information.MinimumCarrierPower = power.MinimumCarrierPower;
                    information.MaximumCarrierPower = power.MaximumCarrierPower;
                    Settings.LastConnectedReaderName = reader.DisplayName;
                    ReaderChangeNotification.ReaderOpened(version);
                    // Set last, so that views refresh once the reconnection has been announced over
                    information.IsConnected = true;
                }
                catch (Exception)
                {
                    // A reader that does not answer is not usable
                    connectionManager.Disconnect();
                }
            }
            else if (connectionManager.ConnectionState == ReaderConnectionState.Disconnected && information.IsConnected)
            {
                commander.Transport = null;
                information.IsConnected = false;
                information.SerialNumber = null;
                information.HasScanner = false;
                information.MinimumCarrierPower = 0;
                information.MaximumCarrierPower = 0;
                ReaderChangeNotification.ReaderClosed();
            }
        }
    }
}
