// Stand-in for the handheld RFID reader with its barcode engine and trigger: answers the protocol's command lines from its own state.
using System;
using System.Collections.Generic;
using System.Linq;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Connections;

namespace QuabeVik.Stubs.Reader
{
    /// <summary>
    /// Answers each command line inside <see cref="WriteLine"/>, one reply line per <see cref="LineReceived"/>,
    /// ending with "OK:" or "ER: reason". Each command word keeps the parameters last sent with it
    /// ("-r" resets them to the defaults, "-n" only stores them).
    /// </summary>
    public partial class StandInReader : IAsciiSerialTransport
    {
        private readonly object sync = new object();
        private readonly List<StandInTag> tags = new List<StandInTag>();
        private readonly Dictionary<string, Dictionary<string, string>> parameters = new Dictionary<string, Dictionary<string, string>>();
        private readonly string serialNumber;
        private readonly bool hasBarcodeEngine;
        private readonly int minimumCarrierPower;
        private readonly int maximumCarrierPower;
        private string barcode;
        private bool isScanning;
        private SwitchState trigger;

        public StandInReader(string displayName, string displayInfoLine, string serialNumber, bool hasBarcodeEngine = true, int minimumCarrierPower = 10, int maximumCarrierPower = 29)
        {
            DisplayName = displayName;
            DisplayInfoLine = displayInfoLine;
            this.serialNumber = serialNumber;
            this.hasBarcodeEngine = hasBarcodeEngine;
            this.minimumCarrierPower = minimumCarrierPower;
            this.maximumCarrierPower = maximumCarrierPower;
        }

        public event EventHandler<string> LineReceived;
        public event EventHandler Closed;

        /// <summary>
        /// Each alert the reader sounds or vibrates
        /// </summary>
        public event EventHandler<string> Alert;

        public string DisplayName { get; }
        public string DisplayInfoLine { get; }
        public bool IsOpen { get; private set; }

        public IReadOnlyList<StandInTag> Tags
        {
            get
            {
                lock (sync)
                {
                    return tags.ToArray();
                }
            }
        }

        /// <summary>
        /// The barcode in front of the engine; a running engine reads it at once
        /// </summary>
        public string Barcode
        {
            get { return barcode; }
            set
            {
                lock (sync)
                {
                    barcode = value;
                    Scan();
                }
            }
        }

        public void PutTag(StandInTag tag)
        {
            lock (sync)
            {
                tags.Add(tag);
            }
        }

        public bool RemoveTag(string epc)
        {
            lock (sync)
            {
                return tags.RemoveAll(tag => tag.Epc.Equals(epc, StringComparison.OrdinalIgnoreCase)) > 0;
            }
        }

        public void PressTrigger()
        {
            SetTrigger(SwitchState.ShortPress);
        }

        public void DoublePressTrigger()
        {
            SetTrigger(SwitchState.DoublePress);
        }

        public void ReleaseTrigger()
        {
            SetTrigger(SwitchState.Off);
        }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            lock (sync)
            {
                IsOpen = false;
                isScanning = false;
            }
        }

        public void Unplug()
        {
            Close();
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void WriteLine(string line)
        {
            lock (sync)
            {
                if (!IsOpen)
                {
                    throw new InvalidOperationException(DisplayName + " is not connected");
                }
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var command = words[0];
                if (!parameters.TryGetValue(command, out var stored))
                {
                    parameters[command] = stored = new Dictionary<string, string>();
                }
                var given = new Dictionary<string, string>();
                for (int i = 1; i < words.Length; ++i)
                {
                    var hasValue = i + 1 < words.Length && !words[i + 1].StartsWith("-");
                    given[words[i].TrimStart('-')] = hasValue ? words[++i] : "";
                }
                if (given.ContainsKey("r"))
                {
                    stored.Clear();
                }
                foreach (var pair in given.Where(pair => pair.Key != "r" && pair.Key != "n"))
                {
                    stored[pair.Key] = pair.Value;
                }
                if (given.ContainsKey("n"))
                {
                    Reply("OK:");
                    return;
                }
                try
                {
                    Run(command, stored);
                }
                catch (FormatException e)
                {
                    Reply("ER: " + e.Message);
                }
            }
        }

        private void Run(string command, Dictionary<string, string> p)
        {
            switch (command)
            {
                case ".in":
                case ".rd":
                case ".wr":
                case ".lk":
                    RunTagCommand(command, p);
                    return;
                case ".bc":
                    Reply(hasBarcodeEngine ? "OK:" : "ER: no barcode engine");
                    isScanning = hasBarcodeEngine;
                    Scan();
                    return;
                case ".ab":
                    isScanning = false;
                    break;
                case ".sa":
                    break;
                case ".ss":
                    Reply("SS: " + SwitchName(trigger));
                    break;
                case ".al":
                    SoundAlert();
                    break;
                case ".vr":
                    Reply("SN: " + serialNumber);
                    if (hasBarcodeEngine)
                    {
                        Reply("BT: 2D imager");
                    }
                    break;
                case ".pr":
                    Reply("PN: " + minimumCarrierPower);
                    Reply("PX: " + maximumCarrierPower);
                    break;
                default:
                    throw new FormatException("unknown command " + command);
            }
            Reply("OK:");
        }

        /// <summary>
        /// Reports the barcode in front of a running engine; the engine stops after a read
        /// </summary>
        private void Scan()
        {
            if (IsOpen && isScanning && barcode != null)
            {
                isScanning = false;
                Reply("BC: " + barcode);
            }
        }

        private void SetTrigger(SwitchState state)
        {
            lock (sync)
            {
                trigger = state;
                if (IsOpen && Parameter(".sa", "as") == "on")
                {
                    Reply("SW: " + SwitchName(state));
                }
            }
        }

        /// <summary>
        /// Sounds the buzzer with the stored alert settings (defaults 2637 Hz, 100 ms, vibrate on)
        /// </summary>
        private void SoundAlert()
        {
            var vibrate = Parameter(".al", "vb") != "off" ? ", vibrate" : "";
            Alert?.Invoke(this, $"buzzer {Parameter(".al", "bt") ?? "2637"} Hz for {Parameter(".al", "bd") ?? "100"} ms{vibrate}");
        }

        private string Parameter(string command, string name)
        {
            return parameters.TryGetValue(command, out var stored) && stored.TryGetValue(name, out var value) ? value : null;
        }

        private static string SwitchName(SwitchState state)
        {
            return state == SwitchState.ShortPress ? "single" : state == SwitchState.DoublePress ? "double" : "off";
        }

        private void Reply(string line)
        {
            LineReceived?.Invoke(this, line);
        }
    }
}
