// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): context, intents, receivers, package manager, assets; answered by QuabeVik.Stubs.Host.AndroidHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using QuabeVik.Stubs.Host;

namespace Android.Content
{
    public class Context
    {
        public string PackageName => AndroidHost.Current.PackageName;

        public PackageManager PackageManager => AndroidHost.Current.PackageManager;

        public AssetManager Assets => AndroidHost.Current.Assets;

        public void SendBroadcast(Intent intent) => AndroidHost.Current.SendBroadcast(intent);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            AndroidHost.Current.RegisterReceiver(this, receiver, filter);
            // Always null here; Android returns the most recent sticky broadcast that matches the
            // filter, or null when there is none.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => AndroidHost.Current.UnregisterReceiver(receiver);

        public void StartActivity(Type type) => AndroidHost.Current.StartActivity(type);
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent
    {
        internal readonly List<string> Categories = new List<string>();
        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public string Package { get; private set; }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, Bundle value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out object value) ? value as string : null;

        public override string ToString() => Action
            + (Categories.Count > 0 ? " categories " + string.Join(",", Categories) : "")
            + (Extras.Count > 0 ? " " + Bundle.Format(Extras) : "");
    }

    public class IntentFilter
    {
        private readonly List<string> actions = new List<string>();
        private readonly List<string> categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => actions.Add(action);

        public void AddCategory(string category) => categories.Add(category);

        public override string ToString() => string.Join(",", actions) + (categories.Count > 0 ? " categories " + string.Join(",", categories) : "");

        // As Android matches: the action is one of the filter's and every category of the intent is in the filter.
        internal bool Matches(Intent intent) => actions.Contains(intent.Action) && intent.Categories.All(categories.Contains);
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum LaunchMode
    {
        SingleTask = 2
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        ScreenSize = 1024
    }

    public class PackageManager
    {
        /// <summary>
        /// The flags are ignored here; Android uses them to choose which extra details the returned
        /// info carries.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
            => AndroidHost.Current.FindPackage(packageName) ?? throw new NameNotFoundException(packageName);

        /// <summary>
        /// Each match gives an empty ResolveInfo, so only the count tells anything; Android's
        /// entries describe the receiver.
        /// </summary>
        public IList<ResolveInfo> QueryBroadcastReceivers(Intent intent, int flags)
            => AndroidHost.Current.ReceiversOf(intent).Select(p => new ResolveInfo()).ToList();

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
    }

    // One receiver that an installed package declares for an intent.
    public class ResolveInfo
    {
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        private readonly string folder;

        internal AssetManager(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Reads from a folder on disk next to the app, where Android reads assets out of the
        /// installed package.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(folder, fileName));
    }
}
