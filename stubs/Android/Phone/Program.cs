// Stand-in for the person holding the phone: starts the app on the stand-in Android host with the stand-in readers, reads typed commands
// (one a line, end of input quits) and prints the page on top after each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using QuabeVik.Stubs.Host;
using QuabeVik.Stubs.Reader;
using TechnologySolutions.Rfid.AsciiProtocol.Connections;

namespace QuabeVik.Stubs.Phone
{
    public static class Program
    {
        private const string Usage = "options: [--package NAME]... [--deny-bluetooth] [--usb]\n"
            + "commands: show | tap N | type N TEXT | pick N INDEX | toggle N | back | webback | webforward | pause | resume | grant | deny | answer N\n"
            + "  | broadcast ACTION [category=CAT] [KEY=VALUE]... | scan TEXT | trigger | release | double | barcode TEXT\n"
            + "  | tag add EPC TID [RSSI] | tag rm EPC | tags | usb plug | usb unplug | wait MS | quit";

        public static int Main(string[] args)
        {
            var packages = new List<string>();
            bool? bluetoothAnswer = null;
            bool usb = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--package" when i + 1 < args.Length:
                        packages.Add(args[++i]);
                        break;
                    case "--deny-bluetooth":
                        bluetoothAnswer = false;
                        break;
                    case "--usb":
                        usb = true;
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            StandInReaders.Register(usb);
            foreach (StandInReader reader in new[] { StandInReaders.Bluetooth, StandInReaders.Usb })
            {
                reader.Alert += (sender, alert) => Console.WriteLine($"[reader alert] {reader.DisplayName}: {alert}");
            }
            AndroidHost host = AndroidHost.Start(packages, bluetoothAnswer, Console.WriteLine);
            Console.Write(host.Screen.Render());

            string line;
            while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
            {
                if (line == "")
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                try
                {
                    Run(host, line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[error] " + e.Message);
                }
                host.Loop.Settle();
                Console.Write(host.Screen.Render());
            }
            return 0;
        }

        private static void Run(AndroidHost host, string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int Number(int i) => int.Parse(words[i]);
            string Rest(int i) => Regex.Match(line, @"^(\S+\s+){" + i + @"}(.*)$").Groups[2].Value;
            StandInReader reader = StandInReaders.Usb.IsOpen ? StandInReaders.Usb : StandInReaders.Bluetooth;
            switch (words[0])
            {
                case "show":
                    break;
                case "tap":
                    host.Screen.Tap(Number(1));
                    break;
                case "type":
                    host.Screen.Type(Number(1), Rest(2));
                    break;
                case "pick":
                    host.Screen.Pick(Number(1), Number(2));
                    break;
                case "toggle":
                    host.Screen.Toggle(Number(1));
                    break;
                case "back":
                    host.Back();
                    break;
                case "webback":
                    host.Screen.WebBack();
                    break;
                case "webforward":
                    host.Screen.WebForward();
                    break;
                case "pause":
                    host.Pause();
                    break;
                case "resume":
                    host.Resume();
                    break;
                case "grant":
                case "deny":
                    host.AnswerPermissions(words[0] == "grant");
                    break;
                case "answer":
                    host.Answer(Number(1));
                    break;
                case "broadcast":
                    var intent = new Intent(words[1]);
                    foreach (var pair in words.Skip(2).Select(w => w.Split('=', 2)))
                    {
                        if (pair[0] == "category")
                        {
                            intent.AddCategory(pair[1]);
                        }
                        else
                        {
                            intent.PutExtra(pair[0], pair[1]);
                        }
                    }
                    Console.WriteLine($"[broadcast] {intent} -> {host.Deliver(intent)} receiver(s)");
                    break;
                case "scan":
                    host.Scan(Rest(1));
                    break;
                case "trigger":
                    reader.PressTrigger();
                    break;
                case "release":
                    reader.ReleaseTrigger();
                    break;
                case "double":
                    reader.DoublePressTrigger();
                    break;
                case "barcode":
                    reader.Barcode = Rest(1);
                    break;
                case "tag" when words[1] == "add":
                    reader.PutTag(new StandInTag(words[2], words[3], words.Length > 4 ? Number(4) : -40));
                    break;
                case "tag" when words[1] == "rm":
                    Console.WriteLine(reader.RemoveTag(words[2]) ? "[reader] tag removed" : "[reader] no such tag");
                    break;
                case "tags":
                    Console.WriteLine($"[reader] {reader.DisplayName}: {reader.Tags.Count} tag(s)");
                    foreach (StandInTag tag in reader.Tags)
                    {
                        Console.WriteLine("  " + tag);
                    }
                    break;
                case "usb" when words[1] == "plug":
                    TransportRegistry.Register(StandInReaders.Usb);
                    // The attach intent carries no extras here, while Android puts the attached
                    // UsbDevice in it under UsbManager.EXTRA_DEVICE.
                    Console.WriteLine($"[usb] reader attached -> {host.Deliver(new Intent("android.hardware.usb.action.USB_DEVICE_ATTACHED"))} receiver(s)");
                    break;
                case "usb" when words[1] == "unplug":
                    TransportRegistry.Unregister(StandInReaders.Usb);
                    StandInReaders.Usb.Unplug();
                    Console.WriteLine("[usb] reader detached");
                    break;
                case "wait":
                    Thread.Sleep(Number(1));
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }
    }
}
