// Replacement of the reader vendor's ASCII protocol library: the data that replies carry (tags, barcodes, trigger) and the trigger's asynchronous responder.
using System;

namespace TechnologySolutions.Rfid.AsciiProtocol
{
    /// <summary>
    /// One tag's part of a reply
    /// </summary>
    public class TransponderData
    {
        public string Epc { get; internal set; }
        public int? Pc { get; internal set; }
        public int? Rssi { get; internal set; }
        public string ReadData { get; internal set; }
        public int? WordsWritten { get; internal set; }
        public bool IsLockSuccess { get; internal set; }
        public TransponderAccessErrorCode? TransponderAccessErrorCode { get; internal set; }
        public TransponderBackscatterErrorCode? TransponderBackscatterErrorCode { get; internal set; }
    }

    public class TransponderDataEventArgs : EventArgs
    {
        public TransponderDataEventArgs(TransponderData transponder)
        {
            Transponder = transponder;
        }

        public TransponderData Transponder { get; }
    }

    public class BarcodeEventArgs : EventArgs
    {
        public BarcodeEventArgs(string barcode, DateTime timestamp)
        {
            Barcode = barcode;
            Timestamp = timestamp;
        }

        public string Barcode { get; }
        public DateTime Timestamp { get; }
    }

    public class SwitchStateEventArgs : EventArgs
    {
        public SwitchStateEventArgs(SwitchState state)
        {
            State = state;
        }

        public SwitchState State { get; }
    }

    /// <summary>
    /// Reports the trigger changes the reader sends as asynchronous "SW: off|single|double" lines
    /// </summary>
    public class SwitchAsynchronousResponder : IAsciiCommandResponder
    {
        public event EventHandler<SwitchStateEventArgs> SwitchStateChanged;

        public bool ProcessReceivedLine(IAsciiResponseLine line, bool moreLinesAvailable)
        {
            if (line.Header != "SW")
            {
                return false;
            }
            SwitchStateChanged?.Invoke(this, new SwitchStateEventArgs(ParseSwitchState(line.Value)));
            return true;
        }

        internal static SwitchState ParseSwitchState(string value)
        {
            switch (value)
            {
                case "single":
                    return SwitchState.ShortPress;
                case "double":
                    return SwitchState.DoublePress;
                default:
                    return SwitchState.Off;
            }
        }
    }
}
