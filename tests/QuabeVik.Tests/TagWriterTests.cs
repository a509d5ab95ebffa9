using System;
using System.Collections.Generic;
using System.Linq;
using Common.Models;
using Common.Services;
using Dispatch;
using QuabeVik.Core;
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Models;
using QuabeVik.Core.Services;
using QuabeVik.Stubs.Reader;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Connections;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;
using Xunit;

namespace QuabeVik.Tests
{
    /// <summary>
    /// The tag writer as the app joins it, driven like a user: a barcode before the stand-in reader's
    /// engine, a tag in its field and the trigger pulled.
    /// </summary>
    public class TagWriterTests : IDisposable
    {
        private const string OldEpc = "E2003412012345678900ABCD";
        private const string NewEpc = "3000AABBCCDD";

        /// <summary>
        /// Settings and the reader registry are process-wide, so each test builds its own reader
        /// and unregisters it in Dispose.
        /// </summary>
        private readonly StandInReader reader = new StandInReader("Test reader", "Bluetooth test", "1128-000001");
        private readonly ReaderConnectionManager manager = new ReaderConnectionManager();
        /// <summary>
        /// Drain waits on this same queue, which the writer is given below.
        /// </summary>
        private readonly SerialQueue queue = new SerialQueue(null, SerialQueueFeatures.SynchronizationContext);
        private readonly TagWriter writer;

        public TagWriterTests()
        {
            var commander = new AsciiCommander();
            var switches = new SwitchAsynchronousResponder();
            commander.AddSynchronousResponder();
            commander.AddResponder(switches);
            var information = new ReaderInformation();
            new ReaderInformationProvider(commander, manager, information);
            writer = new TagWriter(commander, switches, null, information, queue, new SoundPlayer()) { IsEnabled = true };
            // Configuration is set before the reader is registered and connected, and Drain then
            // waits for the work queued meanwhile.
            Configure(EncodingType.Hex);
            TransportRegistry.Register(reader);
            Connect();
            Drain();
        }

        public void Dispose()
        {
            // Unregistering matters because Connect picks the reader with Single, which throws if
            // an earlier test's reader is still registered.
            manager.Disconnect().Wait();
            TransportRegistry.Unregister(reader);
        }

        [Theory]
        [InlineData(0x3000, NewEpc, 0x1800)]                     // shorter EPC: PC length 6 -> 3 words
        [InlineData(0x3100, "112233445566778899AABBCC", 0x3000)] // same length: toggle bit 8 cleared
        [InlineData(0x3000, "112233445566778899AABBCC", 0x3000)] // PC left alone
        public void WritesHexEpcWithItsPcWord(int pc, string epc, int newPc)
        {
            // OldEpc is 24 hex digits, six words, matching the length field of 0x3000 (0x3000 >>
            // 11 = 6). NewEpc's twelve digits give 3 << 11 = 0x1800.
            var tag = Put(OldEpc);
            tag.Pc = pc;
            Scan(epc);
            Write();
            Assert.True(writer.WasLastOperationSuccessful, writer.ResultMessage);
            Assert.Equal((epc, newPc), (tag.Epc, tag.Pc));
        }

        [Fact]
        public void WritesSgtin96WithTheBarcodesSerial()
        {
            Configure(EncodingType.Sgtin96);
            var tag = Put(OldEpc);
            Scan("0180614141123458216789");    // (01) GTIN 80614141123458, (21) serial 6789
            Write();
            // The URI carries company prefix 0614141 and item reference 812345: the GTIN's leading
            // 8 moves before 12345, and check digit 8 is dropped.
            Assert.Equal("3014257BF7194E4000001A85", tag.Epc);
            Assert.Contains("urn:epc:tag:sgtin-96:0.0614141.812345.6789", writer.ResultMessage);
        }

        [Fact]
        public void LocksWithPasswordAndRewritesTheLockedTagWithIt()
        {
            Configure(EncodingType.Hex, locking: true);
            var tag = Put(OldEpc);
            Scan(NewEpc);
            Write();
            Assert.Equal(("12345678", StandInLock.Locked, StandInLock.Locked), (tag.AccessPassword, tag.EpcLock, tag.AccessPasswordLock));

            Configure(EncodingType.Hex);       // no password: the locked EPC refuses
            Scan("3000AABBCCEE");
            Write();
            Assert.Contains("locked", writer.ResultMessage, StringComparison.OrdinalIgnoreCase);
            Assert.Equal(NewEpc, tag.Epc);

            // The password written by the first pull, 12345678, opens the locked EPC again.
            Configure(EncodingType.Hex, locking: true);
            Scan("3000AABBCCEE");
            Write();
            Assert.True(writer.WasLastOperationSuccessful, writer.ResultMessage);
            Assert.Equal("3000AABBCCEE", tag.Epc);
        }

        [Fact]
        public void WritesAndLocksTheKillPassword()
        {
            Configure(EncodingType.Hex, locking: true, kill: true);
            var tag = Put(OldEpc);
            Scan(NewEpc);
            Write();
            Assert.Equal(("87654321", StandInLock.Locked), (tag.KillPassword, tag.KillPasswordLock));
        }

        [Fact]
        public void PermalockedTagCannotBeReverted()
        {
            Configure(EncodingType.Hex, locking: true, permalock: true);
            var tag = Put(OldEpc);
            Scan(NewEpc);
            Write();
            Assert.Equal(StandInLock.Permalocked, tag.EpcLock);
            // This call is not awaited; Drain waits for what it queued.
            writer.RevertTagAsync();
            Drain();
            Assert.Equal("!!! Failed to Unlock !!!", writer.ResultMessage);
            Assert.Equal(NewEpc, tag.Epc);
        }

        [Fact]
        public void ReaderConnectedWhileDisabledTakesTheTriggerOnceEnabled()
        {
            writer.IsEnabled = false;       // another page is shown
            Drain();
            manager.Disconnect().Wait();
            Connect();
            Drain();
            writer.IsEnabled = true;
            Drain();
            Scan(NewEpc);
            Assert.Equal(NewEpc, writer.SourceData);
        }

        [Fact]
        public void WritesTheTagNamedByTheTemporaryEpcBarcode()
        {
            Configure(EncodingType.Hex, temporary: true);
            var other = Put("111111111111111111111111");
            // At -41 dBm the target is weaker than the other tag's default -40, so it cannot be
            // chosen by signal strength. The second scan names it and writes without a trigger
            // pull.
            var target = Put("222222222222222222222222", -41);
            Scan(NewEpc);
            Scan(target.Epc);
            Assert.Equal((NewEpc, "111111111111111111111111"), (target.Epc, other.Epc));
        }

        [Fact]
        public void RevertUnlocksThenClearsPasswordsThenRestoresEpcAndPc()
        {
            Configure(EncodingType.Hex, locking: true, kill: true);
            var tag = Put(OldEpc);
            Scan(NewEpc);
            Write();
            var steps = new List<string>();
            // The handler is subscribed only after the first write, so only the revert's commands
            // are recorded.
            reader.LineReceived += (sender, line) =>
            {
                if (line.StartsWith("LK") || line.StartsWith("WW"))
                {
                    steps.Add(line);
                }
            };
            writer.RevertTagAsync();
            Drain();
            // The lock command must come before both writes, since a locked field refuses writes.
            Assert.Equal(new[] { "LK: done", "WW: 4", "WW: 7" }, steps);
            Assert.Equal((OldEpc, 0x3000, "00000000", "00000000"), (tag.Epc, tag.Pc, tag.KillPassword, tag.AccessPassword));
            Assert.Equal((StandInLock.Unlocked, StandInLock.Unlocked, StandInLock.Unlocked), (tag.EpcLock, tag.AccessPasswordLock, tag.KillPasswordLock));
        }

        /// <summary>
        /// The pair -30 and -61 passes with a lead of 31 dB.
        /// </summary>
        [Theory]
        [InlineData("", "No tag found")]
        [InlineData("-65", "No usable tag found")]                // a single tag must be -62 dBm or stronger
        [InlineData("-40 -50", "Too many tags near the reader")]  // the strongest must lead by 30 dB
        [InlineData("-30 -61", "Tag written:\n" + NewEpc)]
        public void ChoosesTheTargetByRssi(string rssis, string result)
        {
            // Each tag gets a distinct 24-digit EPC: 22 digits of OldEpc plus the index in two hex
            // digits. An empty string yields no tags.
            var tags = rssis.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select((rssi, i) => Put(OldEpc.Substring(2) + i.ToString("X2"), int.Parse(rssi))).ToList();
            Scan(NewEpc);
            Write();
            Assert.Contains(result, writer.ResultMessage);
            // Exactly one tag carries NewEpc after a success, and none after a refusal.
            Assert.Equal(result.StartsWith("Tag") ? new[] { NewEpc } : new string[0], tags.Select(tag => tag.Epc).Where(epc => epc == NewEpc));
        }

        private void Connect() => manager.ConnectAsync(manager.ListAvailableReadersAsync().Result.Single(r => r.Transport == reader)).Wait();

        private StandInTag Put(string epc, int rssi = -40)
        {
            var tag = new StandInTag(epc, "E2806894", rssi);
            reader.PutTag(tag);
            return tag;
        }

        private void Configure(EncodingType encoding, bool locking = false, bool kill = false, bool permalock = false, bool temporary = false)
        {
            Settings.Encoding = encoding;
            Settings.UseLocking = locking;
            // The passwords stay the same whatever the flags, so a later call can still open a tag
            // locked earlier.
            Settings.Password = "12345678";
            Settings.UseKill = kill;
            Settings.KillPassword = "87654321";
            Settings.UsePermalocking = permalock;
            Settings.UseTemporaryEPCBarcode = temporary;
            Settings.AppendSerialNumber = false;
            Settings.ProximitySensitivity = 70;     // 23 dBm on a 10..29 dBm reader
            // This must follow the Settings assignments, because the writer takes its
            // configuration from this call.
            writer.Configuration = TagWriterConfiguration.CreateFromSettings();
            Drain();
        }

        /// <summary>
        /// A barcode in front of the engine, read while the trigger is held
        /// </summary>
        private void Scan(string barcode)
        {
            // The barcode is set before the press, and the drain while held lets the scan finish
            // before release.
            reader.Barcode = barcode;
            reader.PressTrigger();
            Drain();
            reader.ReleaseTrigger();
            Drain();
        }

        /// <summary>
        /// A trigger pull at the target tag
        /// </summary>
        private void Write()
        {
            reader.PressTrigger();
            reader.ReleaseTrigger();
            Drain();
        }

        /// <summary>
        /// Waits (bounded) for the work queued so far on the writer's queue
        /// </summary>
        private void Drain()
        {
            // The empty action completes only after everything queued earlier. After 10 s the
            // assert fails instead of hanging the run.
            Assert.True(queue.DispatchAsync(() => { }).Wait(TimeSpan.FromSeconds(10)));
        }
    }
}
