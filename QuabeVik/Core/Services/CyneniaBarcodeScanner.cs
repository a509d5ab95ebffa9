/*
 * Adapts an ASCII-protocol commander to IBarcodeScanner, raising BarcodeScanned for barcodes
 * received by its monitor command. The monitor BarcodeCommand is built once in the constructor.
 * Its responder is attached to the commander only while IsEnabled is true, and Start and Stop send
 * commands only in that state.
 */
using System;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Commands;

namespace QuabeVik.Core.Services
{
    public class CyneniaBarcodeScanner : IBarcodeScanner
    {
        private bool enabled;
        private AsciiCommander commander;
        private BarcodeCommand barcodeMonitor;

        public bool IsEnabled
        {
            get { return this.enabled; }
            set 
            { 
                // Acts only on a real change, so the responder is never added or removed twice in
                // a row.
                if (this.enabled != value)
                {
                    this.enabled = value;
                    if (this.enabled)
                    {
                        this.commander.AddResponder(this.barcodeMonitor.Responder);
                    }
                    else
                    {
                        this.commander.RemoveResponder(this.barcodeMonitor.Responder);
                    }
                }
            }
        }

        public event EventHandler<BarcodeEventArgs> BarcodeScanned;



        public bool Start()
        {
            if (!this.enabled)
            {
                return false;
            }

            // A new command with ResetParameters set is executed on each start, separate from the
            // monitor command whose responder receives the results.
            BarcodeCommand barcodeCommand = new BarcodeCommand() { ResetParameters = true };
            commander.Execute(barcodeCommand);
            return true;
        }

        public bool Stop()
        {
            if (!this.enabled)
            {
                return false;
            }

            // Stopping sends an abort to the reader but leaves the responder attached.
            AbortCommand abortCommand = new AbortCommand();
            commander.Execute(abortCommand);
            return true;
        }

        public CyneniaBarcodeScanner(IAsciiCommander commander)
        {
            // The cast throws InvalidCastException for any IAsciiCommander that is not an
            // AsciiCommander.
            this.commander = (AsciiCommander)commander;
            this.barcodeMonitor = new BarcodeCommand();
            this.barcodeMonitor.BarcodeReceived += BarcodeResponder_BarcodeReceived;
        }

        private void BarcodeResponder_BarcodeReceived(object sender, BarcodeEventArgs e)
        {
            this.OnBarcodeReceived(e);
        }

        protected virtual void OnBarcodeReceived(BarcodeEventArgs e)
        {
            this.BarcodeScanned?.Invoke(this, e);
        }
    }
}
