// Stand-in for the handheld RFID reader: its radio, which runs the tag commands (.in, .rd, .wr, .lk) over the stand-in tags in its field.
using System;
using System.Collections.Generic;
using System.Linq;
using TechnologySolutions.Rfid.AsciiProtocol;

namespace QuabeVik.Stubs.Reader
{
    public partial class StandInReader
    {
        /// <summary>
        /// Gen2 Select actions 0 to 7 on the target flag, for the tags the mask matches and for the
        /// others: a = assert (A), b = deassert (B), x = negate, n = leave
        /// </summary>
        private const string MatchingActions = "aanxbbnn";
        private const string OtherActions = "bnbnanax";

        private static readonly string[] SelectSwitches = { "sa", "st", "sb", "sd", "so", "sl" };

        /// <summary>
        /// One round over the field: the output power decides which tags are powered, the Select
        /// (if any select switch is set) moves their inventoried flags, and the tags whose flag in the
        /// query session equals the query target answer (strongest first); each answering tag is
        /// accessed and its flag flips. No answer gives "ER: no transponder found".
        /// </summary>
        private void RunTagCommand(string command, Dictionary<string, string> p)
        {
            var power = Number(p, "o", maximumCarrierPower);
            if (power < minimumCarrierPower || power > maximumCarrierPower)
            {
                throw new FormatException("output power out of range");
            }
            // Power model: a tag answers when its RSSI (as seen at full power) is at least -80 dBm
            // plus 2 dB for each dB the output power is below the maximum.
            var weakest = -80 + 2 * (maximumCarrierPower - power);
            var session = Number(p, "qs", 0);
            var target = Text(p, "qt", "a")[0];
            var hasSelect = SelectSwitches.Any(p.ContainsKey);
            var action = Number(p, "sa", 0);
            var selectTarget = Number(p, "st", 0);
            var mask = Text(p, "sd", "");
            if (session > 3 || selectTarget > 3 || action > 7)
            {
                throw new FormatException("unsupported session, select target or action");
            }
            var data = Text(p, "da", "");
            if (command == ".wr" && (data.Length == 0 || data.Length % 4 != 0 || !data.All(Uri.IsHexDigit) || Number(p, "dl", data.Length / 4) != data.Length / 4))
            {
                throw new FormatException("write data and length do not agree");
            }
            var payload = command == ".lk" ? Convert.ToInt32(Text(p, "lp", "none"), 16) : 0;

            var answered = 0;
            foreach (var tag in tags.Where(tag => tag.Rssi >= weakest).OrderByDescending(tag => tag.Rssi).ToList())
            {
                // S0 flags do not outlast the carrier, which is off between commands
                tag.Inventoried[0] = 'a';
                var matched = !hasSelect || tag.Matches(Number(p, "sb", 1), Number(p, "so", 0), Number(p, "sl", mask.Length * 4), mask);
                if (hasSelect)
                {
                    var change = (matched ? MatchingActions : OtherActions)[action];
                    var flag = tag.Inventoried[selectTarget];
                    tag.Inventoried[selectTarget] = change == 'n' ? flag : change == 'x' ? Flip(flag) : change;
                }
                if (tag.Inventoried[session] != target || Text(p, "io", "off") == "on" && !matched)
                {
                    continue;
                }
                tag.Inventoried[session] = Flip(tag.Inventoried[session]);
                ++answered;
                Reply("EP: " + tag.Epc);
                if (Text(p, "ip", "off") == "on")
                {
                    Reply("PC: " + tag.Pc.ToString("X4"));
                }
                if (Text(p, "ir", "off") == "on")
                {
                    Reply("RI: " + tag.Rssi);
                }
                Access(command, p, tag, data, payload);
            }
            if (answered > 0 && Text(p, "al", "on") == "on")
            {
                SoundAlert();
            }
            Reply(answered > 0 ? "OK:" : "ER: no transponder found");
        }

        /// <summary>
        /// Reads, writes or locks one tag. With "-ap" the tag must have that access password; the tag
        /// is secured when its access password is the one given (or zero when none is given).
        /// </summary>
        private void Access(string command, Dictionary<string, string> p, StandInTag tag, string data, int payload)
        {
            if (command == ".in")
            {
                return;
            }
            var password = Text(p, "ap", "00000000");
            var secured = password.Equals(tag.AccessPassword, StringComparison.OrdinalIgnoreCase);
            if (!secured && (p.ContainsKey("ap") || command == ".lk"))
            {
                Reply("AE: " + (int)TransponderAccessErrorCode.InvalidPassword);
                return;
            }
            var bank = Number(p, "db", 1);
            var offset = Number(p, "do", 0);
            TransponderBackscatterErrorCode? error = null;
            switch (command)
            {
                case ".rd":
                    // Length 0 (the default) reads to the end of the bank
                    var length = Number(p, "dl", 0) > 0 ? Number(p, "dl", 0) : tag.Bank(bank).Length / 4 - offset;
                    for (var word = offset; word < offset + Math.Max(length, 1) && error == null; ++word)
                    {
                        error = tag.CheckRead(bank, word, secured);
                    }
                    if (error == null)
                    {
                        Reply("RD: " + tag.Bank(bank).Substring(offset * 4, length * 4));
                    }
                    break;
                case ".wr":
                    // Word by word, so a failure leaves the words before it written
                    var written = 0;
                    for (; written < data.Length / 4 && (error = tag.CheckWrite(bank, offset + written, secured)) == null; ++written)
                    {
                        tag.WriteWord(bank, offset + written, data.Substring(written * 4, 4));
                    }
                    Reply("WW: " + written);
                    break;
                case ".lk":
                    if (tag.Lock(payload))
                    {
                        Reply("LK: done");
                    }
                    else
                    {
                        error = TransponderBackscatterErrorCode.MemoryLocked;
                    }
                    break;
            }
            if (error != null)
            {
                Reply("BE: " + ((int)error).ToString("X2"));
            }
        }

        private static char Flip(char flag)
        {
            return flag == 'a' ? 'b' : 'a';
        }

        private static int Number(Dictionary<string, string> p, string name, int missing)
        {
            return p.TryGetValue(name, out var value) ? int.Parse(value) : missing;
        }

        private static string Text(Dictionary<string, string> p, string name, string missing)
        {
            return p.TryGetValue(name, out var value) ? value : missing;
        }
    }
}
