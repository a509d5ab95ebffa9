/*
 * Wraps a BarcodeCommand so that response lines passed to this object are handled by that
 * command's responder. Barcodes it reports are raised again as BarcodeScanned, but only while
 * IsEnabled is true.
 */
using System;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Commands;

namespace QuabeVik.Core.Services
{
	public class BarcodeMonitor : IMonitorBarcode, IAsciiCommandResponder
	{
		BarcodeCommand barcode;

		public BarcodeMonitor()
		{
			IsEnabled = true;

			barcode = new BarcodeCommand();
			barcode.BarcodeReceived += (sender, e)
				=> { if (IsEnabled) OnBarcodeReceived(e); };
		}

		public event EventHandler<BarcodeEventArgs> BarcodeScanned;

		public bool IsEnabled { get; set; }

		/// <summary>
		/// Each line goes to the wrapped command's responder, and that call's result is returned
		/// unchanged.
		/// </summary>
		bool IAsciiCommandResponder.ProcessReceivedLine(IAsciiResponseLine line, bool moreLinesAvailable)
			=> ((IAsciiCommandResponder) barcode.Responder).ProcessReceivedLine(line, moreLinesAvailable);

		protected virtual void OnBarcodeReceived(BarcodeEventArgs e)
		{
			var handler = BarcodeScanned;
			handler?.Invoke(this, e);
		}
	}
}
