// Stand-in for the Forms Android platform services: Device.PlatformServices on the host's main loop, Device.Info and the system resources.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuabeVik.Stubs.Host
{
    internal class HostPlatformServices : IPlatformServices
    {
        private readonly AndroidHost host;

        public HostPlatformServices(AndroidHost host)
        {
            this.host = host;
        }

        public bool IsInvokeRequired => !host.Loop.IsMainThread;

        /// <summary>
        /// Always Light here, while on Android the theme follows the system's dark mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => host.Loop.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => host.Loop.StartTimer(interval, callback);

        public Ticker CreateTicker() => new LoopTicker(host.Loop);

        // DependencyService looks for [assembly: Dependency] in these.
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// This and the next member throw here, while Forms on Android downloads the stream and
        /// gives an isolated store.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no network on the stand-in host");

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// The address is only printed here, while Android would start an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => host.Output("[open] " + uri);

        public void QuitApplication() => host.Output("[quit]");

        // Nothing is drawn: every view measures the same.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        private class LoopTicker : Ticker
        {
            private readonly MainLoop loop;
            private int generation;

            public LoopTicker(MainLoop loop)
            {
                this.loop = loop;
            }

            protected override void EnableTimer()
            {
                int mine = ++generation;
                loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (mine == generation)
                    {
                        SendSignals();
                    }
                    return mine == generation;
                });
            }

            protected override void DisableTimer() => generation++;
        }
    }

    internal class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The sizes and scale are fixed here, while Android reads them from the device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class HostSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty here, so Device.Styles' system styles do not resolve as they do
        /// on Android.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
