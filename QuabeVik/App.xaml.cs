using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat;
using QuabeVik.ViewModels;
using QuabeVik.Views;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Dispatch;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Connections;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;
using QuabeVik.Core;
using Xamarin.Essentials;
using QuabeVik.Core.Helpers;
using System.Threading.Tasks;
using Common.Services;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace QuabeVik
{
    public partial class App : Xamarin.Forms.Application
    {
        private static TechnologySolutions.Rfid.AsciiProtocol.Extensions.IReaderConnectionManager readerConnectionManager;
        private static ViewModelLocator locator;
        private bool isResumed;
        private bool isUsbCheckRunning;

        public App()
        {
            InitializeComponent();

            // Reading Locator here forces the one-time service registration before the GetInstance
            // calls below.
            var locator = App.Locator;

            // Cast to the concrete NavigationService because Initialize is not on
            // INavigationService.
            var navManager = (SimpleIoc.Default.GetInstance<INavigationService>() as Common.Services.NavigationService);
            var navigationPage = new NavigationPage(new MainPage())
            {
                BarBackgroundColor = (Color)Current.Resources["ScanScanWriteThemeColour"],
                BarTextColor = Color.White
            };
            navManager.Initialize(navigationPage);

            var dialogManager = (SimpleIoc.Default.GetInstance<IDialogService>() as Common.Services.DialogService);
            dialogManager.Initialize(navigationPage);

            MainPage = navigationPage;
        }

        public static ViewModelLocator Locator
        {
            get
            {
                // Registration runs once per process, because locator is static and is only
                // assigned after the services are registered.
                if (locator == null)
                {
                    SimpleIoc.Default.Register<IDialogService>(() => new Common.Services.DialogService());

                    // We need to have navigation services in all circumstances
                    Common.Services.NavigationService navigation = new Common.Services.NavigationService();
                    // Pages are configured against their navigation keys before the service is
                    // registered, so the first navigation can resolve them.
                    navigation.Configure(Common.ViewModels.ConnectViewModel.NavigationKey, typeof(Common.Views.ConnectPage));
                    navigation.Configure(SettingsViewModel.NavigationKey, typeof(SettingsPage));
                    navigation.Configure(HelpViewModel.NavigationKey, typeof(HelpPage));

                    // Guards against a second registration, which SimpleIoc rejects for an
                    // interface that is already registered.
                    if (!SimpleIoc.Default.IsRegistered<GalaSoft.MvvmLight.Views.INavigationService>())
                    {
                        // Services
                        SimpleIoc.Default.Register<GalaSoft.MvvmLight.Views.INavigationService>(() => navigation);
                        SimpleIoc.Default.Register<Common.ViewModels.IDispatcher>(() => new Common.Services.Dispatcher());
                        SimpleIoc.Default.Register<Common.Services.IRecurringTimerService>(() => new Common.Services.RecurringTimerService());

                        // We are unable the use the shell (UWP) sound player, or hit the behaviour of the linker
                        // with Android.
                        var player = new Core.SoundPlayer();
                        // Played once at startup, before the player is registered; the factory
                        // below hands out this same instance.
                        player.PlayEmbeddedResource("QuabeVik.Core.Sounds.silence.wav");

                        SimpleIoc.Default.Register<Core.ISoundPlayer>(() => { return player; });
                        // One queue instance is registered, so every consumer shares a single
                        // serial order.
                        var serialQueue = new SerialQueue(null, SerialQueueFeatures.SynchronizationContext);
                        SimpleIoc.Default.Register(() => { return serialQueue; });
                        SimpleIoc.Default.Register(() => { return DependencyService.Get<Core.Helpers.IBaseUrl>(); });

                        readerConnectionManager = new TechnologySolutions.Rfid.AsciiProtocol.Extensions.ReaderConnectionManager();
                        readerConnectionManager.ConnectionStateChanged += ReaderConnectionManager_ConnectionStateChanged;
                        SimpleIoc.Default.Register(() => { return readerConnectionManager; });

                        SimpleIoc.Default.Register<SwitchAsynchronousResponder>();
                        // SimpleIoc caches the default instance, so this commander is built once
                        // on first request.
                        SimpleIoc.Default.Register<IAsciiCommander>(() =>
                        {
                            var commander = new AsciiCommander();
                            commander.ResponderChainError += Commander_ResponderChainError;
                            // The synchronous responder is added before the switch responder, so
                            // it comes first in the responder chain.
                            commander.AddSynchronousResponder();
                            commander.AddResponder(SimpleIoc.Default.GetInstance<SwitchAsynchronousResponder>());
                            return commander;
                        });

                        // Reader Information
                        SimpleIoc.Default.Register<Common.Models.ReaderInformation>();
                        // Passing true creates the provider at registration time rather than on
                        // first request.
                        SimpleIoc.Default.Register<Common.Services.ReaderInformationProvider>(true);
                    }

                    locator = new ViewModelLocator();
                }

                return locator;
            }
        }

        private static void Commander_ResponderChainError(object sender, TechnologySolutions.Rfid.AsciiProtocol.ResponderChainExceptionArgs e)
        {
        }

        private static void ReaderConnectionManager_ConnectionStateChanged(object sender, EventArgs e)
        {
            // Connection events can arrive off the UI thread, so the screen setting is applied on
            // the main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                UpdateScreenSleep();
            });
        }

        public static void UpdateScreenSleep()
        {
            bool screenKeepOn = false;
            if (Settings.KeepScreenOn)
            {
                // Whilst there is a reader connection, we must keep the screen on (selection lost on sleep)
                screenKeepOn = readerConnectionManager.ConnectedReader != null || readerConnectionManager.ConnectionState != ReaderConnectionState.Disconnected;
            }
            try
            {
                // Other platforms leave the screen setting as it is.
                switch(Device.RuntimePlatform)
                {
                    case Device.Android:
                    case Device.iOS:
                        DeviceDisplay.KeepScreenOn = screenKeepOn;
                        break;
                }
            }
            catch (Exception)
            { 
            }
        }

        protected override void OnStart()
        {
            // Configure on start up as when connected to a reader, this should be the first method hit (OnSleep) (Android)
            On<Xamarin.Forms.PlatformConfiguration.Android>().SendDisappearingEventOnPause(!Settings.UseReaderExclusively)
                .SendAppearingEventOnResume(!Settings.UseReaderExclusively);

            // Startup goes through the same reconnect logic as a resume and starts the USB check
            // timer.
            OnResume();
        }

        protected override void OnSleep()
        {
            // The recurring check returns isResumed, so its next tick returns false.
            isResumed = false;

            // We only need to reconnect in USB mode, otherwise we retain the bluetooth connection
            if (!Settings.UseReaderExclusively)
            {
                // Only disconnect if we're connected already
                if (readerConnectionManager.ConnectedReader != null)
                {
                    // Fire and forget
                    readerConnectionManager.Disconnect();
                }
            }
        }

        protected override void OnResume()
        {
            UpdateScreenSleep();

            // Only start off the connection timer if we're not already connected
            if (readerConnectionManager.ConnectedReader == null && readerConnectionManager.ConnectionState == ReaderConnectionState.Disconnected)
            {
                // It is possible for us to be in the middle of making a connection, so if we are then let that continute to
                // do its thing, though we should consider the USB connection because the connection has been switched, giving
                // us at least 4 secodns to change over (assuming that the USB path is a short one)

                string lastReader = Settings.LastConnectedReaderName;
                // With no saved reader name, no reconnect is attempted here, but the USB check
                // timer still starts below.
                if (!string.IsNullOrEmpty(lastReader))
                {
                    // Check for a last reader and fire and forget
                    Task.Run(async () =>
                    {
                        var readers = await readerConnectionManager.ListAvailableReadersAsync();
                        // A reader counts as USB only when its DisplayInfoLine contains the
                        // case-sensitive text "USB".
                        var usbReader = readers.Where(x => x.DisplayInfoLine.Contains("USB"));

                        // Prefer to connect to USB if we have a single USB reader available
                        if (usbReader.Count() == 1)
                        {
                            // Returning here skips the last-reader lookup once a USB reader has
                            // been chosen.
                            await ReconnectReader(usbReader.First());
                            return;
                        }

                        // The name must match exactly once; zero or several matches leave the
                        // reader disconnected.
                        var availReader = readers.Where(x => x.DisplayName == lastReader);
                        if (availReader.Count() == 1)
                        {
                            await ReconnectReader(availReader.First());
                        }
                    });
                }
            }

            // Set before the timer starts so that the first tick is not ignored.
            isResumed = true;
            // The check runs every 2000 ms until it returns false; a check still running from
            // before a short sleep carries on instead of a second one starting.
            if (!isUsbCheckRunning)
            {
                isUsbCheckRunning = true;
                SimpleIoc.Default.GetInstance<IRecurringTimerService>().StartTimer(TimeSpan.FromMilliseconds(2000), CheckForUsbReconnect);
            }
        }

        // Every time we wake-up we should check for an available reader, the AutoDetect feature of the connection manager
        // is too slow
        private bool CheckForUsbReconnect()
        {
            if (isResumed)
            {
                bool usbNeeded = false;
                if (readerConnectionManager.ConnectedReader == null)
                {
                    // Not connected and not connecting, kick the connection off
                    usbNeeded = readerConnectionManager.ConnectionState == ReaderConnectionState.Disconnected;
                }
                else
                {
                    // Check to see if the current connection is a USB, if it is not then we have
                    // a chance to switch to using a USB connection
                    usbNeeded = !readerConnectionManager.ConnectedReader.DisplayInfoLine.Contains("USB");
                }

                if (usbNeeded)
                {
                    Task.Run(async () =>
                    {
                        var readers = await readerConnectionManager.ListAvailableReadersAsync();
                        var usbReader = readers.Where(x => x.DisplayInfoLine.Contains("USB"));

                        // Prefer to connect to USB if we have a single USB reader available
                        if (usbReader.Count() == 1)
                        {
                            await ReconnectReader(usbReader.First());
                        }
                    });
                }
            }

            isUsbCheckRunning = isResumed;
            return isResumed;
        }

        // This will connect to the specified reader and update the UI
        private async Task ReconnectReader(INamedReader reader)
        {
            // The reconnecting state is announced before connecting so the UI can show it during
            // the attempt.
            ReaderChangeNotification.ReaderReconnecting(reader);

            try
            {
                await readerConnectionManager.ConnectAsync(reader);
            }
            finally
            {
                // If we are not connected, then we must remove the connecting status
                if (!readerConnectionManager.IsConnected)
                {
                    ReaderChangeNotification.ReaderReconnecting(null);
                }
            }
        }
    }
}
