// Stand-in for the Android device under the app: installed packages (the app from its manifest, and host scanner services),
// activity lifecycle, broadcasts and receivers, runtime permissions, dialogs, and the Forms application's pages on the main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FormsApplication = Xamarin.Forms.Application;

namespace QuabeVik.Stubs.Host
{
    public class AndroidHost
    {
        // Host scanner services a device may have: the intents their receivers take, and how each broadcasts a decoded barcode
        // (for the two DataWedge services the action is the one set in the device's DataWedge profile).
        private static readonly ScannerService[] Services =
        {
            new ScannerService("com.intermec.datacollectionservice", "com.cynenia.action.BARCODE_DATA", null, "data",
                "com.honeywell.aidc.action.ACTION_CLAIM_SCANNER", "com.honeywell.aidc.action.ACTION_RELEASE_SCANNER", "com.honeywell.aidc.action.ACTION_CONTROL_SCANNER"),
            new ScannerService("com.datalogic.scan", "com.datalogic.decodewedge.decode_action", "com.datalogic.decodewedge.decode_category", "com.datalogic.decode.intentwedge.barcode_string",
                "com.datalogic.decode.action.START_DECODE", "com.datalogic.decode.action.STOP_DECODE"),
            new ScannerService("com.symbol.datawedge", "com.quabevik.scanscanwrite.ZEBRA_BARCODE", null, "com.symbol.datawedge.data_string",
                "com.symbol.datawedge.api.ACTION"),
            new ScannerService("com.motorolasolutions.emdk.datawedge", "com.quabevik.scanscanwrite.MOTOROLA_BARCODE", null, "com.motorolasolutions.emdk.datawedge.data_string",
                "com.motorolasolutions.emdk.datawedge.api.ACTION_SOFTSCANTRIGGER"),
        };

        private readonly Dictionary<string, PackageInfo> packages = new Dictionary<string, PackageInfo>();
        private readonly Dictionary<string, string[]> packageReceivers = new Dictionary<string, string[]>();
        private readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        private readonly HashSet<string> declaredPermissions, grantedPermissions = new HashSet<string>(), refusedPermissions = new HashSet<string>();
        private readonly List<(string Text, (string Text, Action Action)[] Buttons)> alerts = new List<(string, (string, Action)[])>();
        private (Activity Activity, string[] Permissions, int Code)? pendingRequest;
        private Page shown;

        public AndroidHost(string appFolder, IEnumerable<string> installedPackages, Action<string> output)
        {
            Current = this;
            Output = output;
            Loop = new MainLoop(e => Output("[crash] " + e));
            Screen = new Screen(this);
            Assets = new AssetManager(Path.Combine(appFolder, "Assets"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(appFolder, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            packages[PackageName] = new PackageInfo { PackageName = PackageName, VersionName = (string)manifest.Attribute(android + "versionName"), LongVersionCode = (long)manifest.Attribute(android + "versionCode") };
            declaredPermissions = new HashSet<string>(manifest.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")));
            foreach (string package in installedPackages)
            {
                // Every other installed package gets the fixed version 1.0 and version code 1, and
                // receives only the intents its entry in Services lists; an unknown package
                // receives none.
                packages[package] = new PackageInfo { PackageName = package, VersionName = "1.0", LongVersionCode = 1 };
                packageReceivers[package] = Services.FirstOrDefault(s => s.Package == package)?.Receives ?? new string[0];
            }
        }

        public static AndroidHost Current { get; private set; }

        public Action<string> Output { get; set; }

        public MainLoop Loop { get; }

        public Screen Screen { get; }

        // Answers each permission request at once when set; otherwise Grant/Deny does.
        public bool? PermissionAnswer { get; set; }

        public string PackageName { get; }

        public Context ApplicationContext { get; } = new Context();

        public PackageManager PackageManager { get; } = new PackageManager();

        public AssetManager Assets { get; }

        public Activity Foreground { get; private set; }

        internal FormsApplication Application { get; private set; }

        // Starts the app in this process as Android would: its launcher activity from QuabeVik.Droid, next to this program.
        public static AndroidHost Start(IEnumerable<string> installedPackages, bool? permissionAnswer, Action<string> output)
        {
            var host = new AndroidHost(AppContext.BaseDirectory, installedPackages, output) { PermissionAnswer = permissionAnswer };
            host.Launch(Assembly.Load("QuabeVik.Droid"));
            return host;
        }

        public void Launch(Assembly app)
        {
            Type launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Loop.Invoke(() => RunActivity(launcher));
            Loop.Settle();
        }

        internal void StartActivity(Type type) => Loop.Post(() => RunActivity(type));

        private void RunActivity(Type type)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            Step(activity, "create", () => activity.OnCreate(null));
            // An activity that finishes in OnCreate is never started or made foreground, and no
            // destroy step runs, where Android would go on to destroy it.
            if (activity.IsFinishing)
            {
                Output($"[activity] {type.Name}: finish");
                return;
            }
            Activity previous = Foreground;
            // The new activity is created before the previous one pauses; Android pauses the
            // previous activity first, then creates, starts and resumes the new one, and stops the
            // old one last.
            previous?.OnPause();
            Step(activity, "start", activity.OnStart);
            Step(activity, "resume", activity.OnResume);
            Foreground = activity;
            previous?.OnStop();
        }

        private void Step(Activity activity, string step, Action action)
        {
            Output($"[activity] {activity.GetType().Name}: {step}");
            action();
        }

        // The app goes to the background and comes back: Android stops it after pausing and starts it before resuming.
        public void Pause() => Loop.Invoke(() =>
        {
            Step(Foreground, "pause", Foreground.OnPause);
            Step(Foreground, "stop", Foreground.OnStop);
        });

        public void Resume() => Loop.Invoke(() =>
        {
            Step(Foreground, "start", Foreground.OnStart);
            Step(Foreground, "resume", Foreground.OnResume);
        });

        internal PackageInfo FindPackage(string name) => packages.TryGetValue(name, out PackageInfo info) ? info : null;

        internal IEnumerable<string> ReceiversOf(Intent intent)
            => packageReceivers.Where(p => (intent.Package == null || intent.Package == p.Key) && p.Value.Contains(intent.Action)).Select(p => p.Key);

        internal void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            receivers.Add((context, receiver, filter));
            Output($"[receiver] {Name(receiver)} registered for {filter}");
        }

        internal void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (receivers.RemoveAll(r => r.Receiver == receiver) == 0)
            {
                throw new ArgumentException("Receiver not registered: " + Name(receiver));
            }
            Output($"[receiver] {Name(receiver)} unregistered");
        }

        private static string Name(object o) => o.GetType().FullName.Substring(o.GetType().Namespace.Length + 1).Replace('+', '.');

        internal void SendBroadcast(Intent intent)
        {
            // Other packages' receivers only log the broadcast; only the app's own registered
            // receivers run, and only when the intent names no package or the app's own.
            foreach (string package in ReceiversOf(intent))
            {
                Output($"[broadcast] to {package}: {intent}");
            }
            if (intent.Package == null || intent.Package == PackageName)
            {
                Deliver(intent);
            }
        }

        // Hands the intent to the app's registered receivers whose filter matches, on the main loop; returns how many.
        public int Deliver(Intent intent) => Loop.Invoke(() =>
        {
            var matching = receivers.Where(r => r.Filter.Matches(intent)).ToList();
            matching.ForEach(r => Loop.Post(() => r.Receiver.OnReceive(r.Context, intent)));
            return matching.Count;
        });

        // The installed host scanner service (first in the app's order of preference) decodes a barcode and broadcasts it.
        public void Scan(string barcode)
        {
            ScannerService service = Services.FirstOrDefault(s => packages.ContainsKey(s.Package));
            if (service == null)
            {
                Output("[scan] no host scanner service is installed");
                return;
            }
            var intent = new Intent(service.ScanAction).PutExtra(service.ScanExtra, barcode);
            if (service.ScanCategory != null)
            {
                intent.AddCategory(service.ScanCategory);
            }
            Output($"[broadcast] from {service.Package}: {intent} -> {Deliver(intent)} receiver(s)");
        }

        internal int CheckPermission(string permission) => (int)(grantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied);

        internal bool ShouldShowRationale(string permission) => refusedPermissions.Contains(permission);

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // A new request replaces any that is still open; the activity learns the outcome only
            // through OnRequestPermissionsResult once it is answered.
            pendingRequest = (activity, permissions, requestCode);
            Output($"[permission] {activity.GetType().Name} asks for {string.Join(", ", permissions)} (grant or deny)");
            if (PermissionAnswer != null)
            {
                Loop.Post(() => AnswerPermissions(PermissionAnswer.Value));
            }
        }

        public void AnswerPermissions(bool grant) => Loop.Invoke(() =>
        {
            if (pendingRequest == null)
            {
                Output("[permission] no request is open");
                return;
            }
            var (activity, permissions, code) = pendingRequest.Value;
            pendingRequest = null;
            // A permission the manifest does not declare is refused without asking.
            var results = permissions.Select(p => grant && declaredPermissions.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
            for (int i = 0; i < permissions.Length; i++)
            {
                (results[i] == Permission.Granted ? grantedPermissions : refusedPermissions).Add(permissions[i]);
                (results[i] == Permission.Granted ? refusedPermissions : grantedPermissions).Remove(permissions[i]);
            }
            Output($"[permission] {string.Join(", ", permissions.Zip(results, (p, r) => p + " " + r))}");
            activity.OnRequestPermissionsResult(code, permissions, results);
        });

        internal void ShowAlert(string title, string message, params (string Text, Action Action)[] buttons)
        {
            string text = $"{title}: {Regex.Replace(message ?? "", @"\s*\n\s*", " ")}  " + string.Join("  ", buttons.Select((b, i) => $"[{i + 1}] {b.Text}"));
            lock (alerts)
            {
                alerts.Add((text, buttons));
            }
            Output("[alert] " + text);
        }

        internal IEnumerable<string> OpenAlerts
        {
            get
            {
                lock (alerts)
                {
                    return alerts.Select(a => a.Text).ToList();
                }
            }
        }

        // Presses button n (from 1) of the dialog on top.
        public void Answer(int n) => Loop.Invoke(() =>
        {
            (string Text, Action Action)[] buttons;
            lock (alerts)
            {
                // n counts from 1; with no dialog open or an n outside the top dialog's buttons,
                // the dialog stays open and only a message is logged.
                if (alerts.Count == 0 || n < 1 || n > alerts[^1].Buttons.Length)
                {
                    Output("[alert] no such button");
                    return;
                }
                buttons = alerts[^1].Buttons;
                alerts.RemoveAt(alerts.Count - 1);
            }
            buttons[n - 1].Action();
        });

        internal void Attach(FormsApplication application)
        {
            Application = application;
            // Forms alerts arrive as the Xamarin.SendAlert message: with no accept button the one
            // button answers false, otherwise button 1 answers true and button 2 false.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, a) => ShowAlert(a.Title, a.Message, a.Accept == null
                ? new[] { (a.Cancel, (Action)(() => a.SetResult(false))) }
                : new[] { (a.Accept, (Action)(() => a.SetResult(true))), (a.Cancel, () => a.SetResult(false)) }));
            application.ModalPushed += (sender, e) => ShowCurrentPage();
            application.ModalPopped += (sender, e) => ShowCurrentPage();
            application.MainPage.IsPlatformEnabled = true;
            if (application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => ShowCurrentPage();
                navigation.Popped += (sender, e) => ShowCurrentPage();
                navigation.PoppedToRoot += (sender, e) => ShowCurrentPage();
            }
        }

        internal void ShowFirstPage()
        {
            Application.MainPage.SendAppearing();
            shown = Screen.CurrentPage;
        }

        // Navigation changed the page on top: the old one disappears, the new one appears.
        private void ShowCurrentPage()
        {
            Page page = Screen.CurrentPage;
            // Navigation events that leave the same page on top are ignored, so that page does not
            // appear twice.
            if (page == shown)
            {
                return;
            }
            shown?.SendDisappearing();
            shown = page;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        // The hardware back button: closes a modal page, else lets the pages handle it (a NavigationPage pops).
        public void Back() => Loop.Invoke(() =>
        {
            if (Application.MainPage.Navigation.ModalStack.Count > 0)
            {
                Application.MainPage.Navigation.PopModalAsync();
            }
            else if (!Application.MainPage.SendBackButtonPressed())
            {
                Output("[back] on the first page Android would close the app; ignored here");
            }
        });

        private class ScannerService
        {
            public ScannerService(string package, string scanAction, string scanCategory, string scanExtra, params string[] receives)
            {
                Package = package;
                ScanAction = scanAction;
                ScanCategory = scanCategory;
                ScanExtra = scanExtra;
                Receives = receives;
            }

            public string Package, ScanAction, ScanCategory, ScanExtra;
            public string[] Receives;
        }
    }
}
