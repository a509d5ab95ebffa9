// Replacement of the reader vendor's ASCII protocol library: the commands the app sends (tag, barcode, trigger, alert and reader information commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TechnologySolutions.Rfid.AsciiProtocol.Parameters;

namespace TechnologySolutions.Rfid.AsciiProtocol.Commands
{
    /// <summary>
    /// Base of the tag commands: select and query switches, and the tag records of the reply.
    /// A record starts with "EP: epc" and may go on with "PC: hex", "RI: dBm", "RD: hex data",
    /// "WW: words written", "BE: backscatter error (hex)", "AE: access error", "LK: done".
    /// </summary>
    public abstract class TransponderCommandBase : AsciiCommandBase, IQueryParameters, ISelectParameters
    {
        private TransponderData record;

        protected TransponderCommandBase(string commandWord)
            : base(commandWord)
        {
        }

        public event EventHandler<TransponderDataEventArgs> TransponderReceived;

        public TriState? UseAlert { get; set; }
        public QuerySession? QuerySession { get; set; }
        public QuerySelect? QuerySelect { get; set; }
        public QueryTarget? QueryTarget { get; set; }
        public TriState? InventoryOnly { get; set; }
        public SelectAction? SelectAction { get; set; }
        public SelectTarget? SelectTarget { get; set; }
        public Databank? SelectBank { get; set; }
        public string SelectData { get; set; }
        public int SelectOffset { get; set; } = -1;
        public int SelectLength { get; set; } = -1;

        public override void BeginExecution()
        {
            record = null;
        }

        protected override void AppendParameters(StringBuilder line)
        {
            Append(line, "al", UseAlert);
            Append(line, "qs", QuerySession);
            Append(line, "qa", QuerySelect);
            Append(line, "qt", QueryTarget);
            Append(line, "io", InventoryOnly);
            Append(line, "sa", SelectAction);
            Append(line, "st", SelectTarget);
            Append(line, "sb", SelectBank);
            Append(line, "sd", SelectData);
            Append(line, "so", SelectOffset);
            Append(line, "sl", SelectLength);
        }

        protected override bool ProcessReply(IAsciiResponseLine line)
        {
            if (line.Header == "EP")
            {
                EndOfReply();
                record = new TransponderData { Epc = line.Value };
                return true;
            }
            if (record == null)
            {
                return false;
            }
            switch (line.Header)
            {
                case "PC":
                    record.Pc = int.Parse(line.Value, NumberStyles.HexNumber);
                    return true;
                case "RI":
                    record.Rssi = int.Parse(line.Value);
                    return true;
                case "RD":
                    record.ReadData = line.Value;
                    return true;
                case "WW":
                    record.WordsWritten = int.Parse(line.Value);
                    return true;
                case "BE":
                    record.TransponderBackscatterErrorCode = (TransponderBackscatterErrorCode)int.Parse(line.Value, NumberStyles.HexNumber);
                    return true;
                case "AE":
                    record.TransponderAccessErrorCode = (TransponderAccessErrorCode)int.Parse(line.Value);
                    return true;
                case "LK":
                    record.IsLockSuccess = true;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reports the record in progress
        /// </summary>
        protected override void EndOfReply()
        {
            var transponder = record;
            record = null;
            if (transponder != null)
            {
                OnTransponderReceived(transponder);
            }
        }

        protected virtual void OnTransponderReceived(TransponderData transponder)
        {
            TransponderReceived?.Invoke(this, new TransponderDataEventArgs(transponder));
        }
    }

    /// <summary>
    /// ".in": inventory the tags in the field
    /// </summary>
    public class InventoryCommand : TransponderCommandBase
    {
        public InventoryCommand()
            : base(".in")
        {
        }
    }

    /// <summary>
    /// ".rd": read words of a memory bank from each tag
    /// </summary>
    public class ReadTransponderCommand : TransponderCommandBase
    {
        private readonly List<TransponderData> transponders = new List<TransponderData>();

        public ReadTransponderCommand()
            : base(".rd")
        {
        }

        public Databank? Bank { get; set; }
        public int Offset { get; set; } = -1;
        public int Length { get; set; } = -1;
        public TriState? IncludePC { get; set; }
        public TriState? IncludeTransponderRssi { get; set; }

        /// <summary>
        /// Output power in dBm (-1: the reader's default)
        /// </summary>
        public int OutputPower { get; set; } = -1;

        /// <summary>
        /// The tags of the last execution
        /// </summary>
        public IEnumerable<TransponderData> Transponders => transponders;

        public override void BeginExecution()
        {
            base.BeginExecution();
            transponders.Clear();
        }

        protected override void AppendParameters(StringBuilder line)
        {
            base.AppendParameters(line);
            Append(line, "db", Bank);
            Append(line, "do", Offset);
            Append(line, "dl", Length);
            Append(line, "ip", IncludePC);
            Append(line, "ir", IncludeTransponderRssi);
            Append(line, "o", OutputPower);
        }

        protected override void OnTransponderReceived(TransponderData transponder)
        {
            transponders.Add(transponder);
            base.OnTransponderReceived(transponder);
        }
    }

    /// <summary>
    /// ".wr": write words to a memory bank of each tag
    /// </summary>
    public class WriteTransponderCommand : TransponderCommandBase
    {
        public WriteTransponderCommand()
            : base(".wr")
        {
        }

        public Databank? Bank { get; set; }
        public int Offset { get; set; } = -1;
        public int Length { get; set; } = -1;
        public string Data { get; set; }
        public string AccessPassword { get; set; }

        protected override void AppendParameters(StringBuilder line)
        {
            base.AppendParameters(line);
            Append(line, "db", Bank);
            Append(line, "do", Offset);
            Append(line, "dl", Length);
            Append(line, "da", Data);
            Append(line, "ap", AccessPassword);
        }
    }

    /// <summary>
    /// ".lk": apply a Gen2 lock payload (see <see cref="LockPayload"/>) to each tag
    /// </summary>
    public class LockTransponderCommand : TransponderCommandBase
    {
        public LockTransponderCommand()
            : base(".lk")
        {
        }

        public string AccessPassword { get; set; }
        public string LockPayload { get; set; }

        protected override void AppendParameters(StringBuilder line)
        {
            base.AppendParameters(line);
            Append(line, "ap", AccessPassword);
            Append(line, "lp", LockPayload);
        }
    }

    /// <summary>
    /// ".bc": start the barcode engine; it replies at once and reports the scan later as an
    /// asynchronous "BC: data" line, which this command's <see cref="AsciiCommandBase.Responder"/> turns into <see cref="BarcodeReceived"/>
    /// </summary>
    public class BarcodeCommand : AsciiCommandBase
    {
        public BarcodeCommand()
            : base(".bc")
        {
        }

        public event EventHandler<BarcodeEventArgs> BarcodeReceived;

        protected override bool ProcessReply(IAsciiResponseLine line)
        {
            if (line.Header != "BC")
            {
                return false;
            }
            BarcodeReceived?.Invoke(this, new BarcodeEventArgs(line.Value, DateTime.Now));
            return true;
        }
    }

    /// <summary>
    /// ".ab": stop what the reader is doing (the barcode engine)
    /// </summary>
    public class AbortCommand : AsciiCommandBase
    {
        public AbortCommand()
            : base(".ab")
        {
        }
    }

    /// <summary>
    /// ".sa": what the trigger does and whether its changes are reported as "SW:" lines
    /// </summary>
    public class SwitchActionCommand : AsciiCommandBase
    {
        public SwitchActionCommand()
            : base(".sa")
        {
        }

        public SwitchAction? SinglePressAction { get; set; }
        public SwitchAction? DoublePressAction { get; set; }
        public TriState? AsynchronousReportingEnabled { get; set; }

        protected override void AppendParameters(StringBuilder line)
        {
            Append(line, "sp", SinglePressAction);
            Append(line, "dp", DoublePressAction);
            Append(line, "as", AsynchronousReportingEnabled);
        }
    }

    /// <summary>
    /// ".ss": the trigger state now ("SS: off|single|double")
    /// </summary>
    public class SwitchStateCommand : AsciiCommandBase
    {
        public SwitchStateCommand()
            : base(".ss")
        {
        }

        public SwitchState State { get; private set; }

        protected override bool ProcessReply(IAsciiResponseLine line)
        {
            if (line.Header != "SS")
            {
                return false;
            }
            State = SwitchAsynchronousResponder.ParseSwitchState(line.Value);
            return true;
        }
    }

    /// <summary>
    /// ".al": sound the buzzer / vibrate (with "-n": only store the settings the reader's alerts use)
    /// </summary>
    public class AlertCommand : AsciiCommandBase
    {
        public AlertCommand()
            : base(".al")
        {
        }

        public BuzzerTone? BuzzerTone { get; set; }
        public AlertDuration? AlertDuration { get; set; }
        public TriState? VibrateEnabled { get; set; }

        protected override void AppendParameters(StringBuilder line)
        {
            Append(line, "bt", BuzzerTone);
            Append(line, "bd", AlertDuration);
            Append(line, "vb", VibrateEnabled);
        }
    }

    /// <summary>
    /// ".vr": the reader's facts ("SN: serial", "BT: barcode engine" when it has one)
    /// </summary>
    public class VersionInformationCommand : AsciiCommandBase
    {
        public VersionInformationCommand()
            : base(".vr")
        {
        }

        public string SerialNumber { get; private set; }
        public string BarcodeEngineType { get; private set; }

        public override void BeginExecution()
        {
            SerialNumber = BarcodeEngineType = null;
        }

        protected override bool ProcessReply(IAsciiResponseLine line)
        {
            switch (line.Header)
            {
                case "SN":
                    SerialNumber = line.Value;
                    return true;
                case "BT":
                    BarcodeEngineType = line.Value;
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// ".pr": the output power range ("PN: minimum", "PX: maximum", dBm)
    /// </summary>
    public class CarrierPowerRangeCommand : AsciiCommandBase
    {
        public CarrierPowerRangeCommand()
            : base(".pr")
        {
        }

        public int MinimumCarrierPower { get; private set; }
        public int MaximumCarrierPower { get; private set; }

        protected override bool ProcessReply(IAsciiResponseLine line)
        {
            switch (line.Header)
            {
                case "PN":
                    MinimumCarrierPower = int.Parse(line.Value);
                    return true;
                case "PX":
                    MaximumCarrierPower = int.Parse(line.Value);
                    return true;
            }
            return false;
        }
    }
}
