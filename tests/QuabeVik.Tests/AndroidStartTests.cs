using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Android.Content;
using Common.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Services;
using QuabeVik.ViewModels;
using QuabeVik.Stubs.Host;
using QuabeVik.Stubs.Reader;
using Xunit;

namespace QuabeVik.Tests
{
    /// <summary>
    /// The app started as Android starts it (launcher activity, MainActivity, App) on the stand-in host, with the
    /// Datalogic scanner service installed. One start for the class: the app's services are process-wide.
    /// </summary>
    public class AndroidStartTests : IClassFixture<AndroidStartTests.StartedApp>
    {
        private readonly StartedApp app;

        public AndroidStartTests(StartedApp app)
        {
            this.app = app;
        }

        [Fact]
        public void StartShowsTheMainPageWithNoReader()
        {
            Assert.Contains("[activity] SplashActivity: finish", app.Output);
            Assert.Contains("[activity] MainActivity: resume", app.Output);
            Assert.Contains("No Reader Connected", app.FirstPage);
            Assert.Contains("Tap here to select a reader", app.FirstPage);
        }

        [Fact]
        public void DatalogicBroadcastReachesTheHostScanner()
        {
            var scanner = SimpleIoc.Default.GetInstance<IHostBarcodeScanner>();
            Assert.Equal("DatalogicBarcodeScanner", scanner.GetType().Name);
            string scanned = null;
            scanner.BarcodeScanned += (sender, e) => scanned = e.Barcode;

            var intent = new Intent("com.datalogic.decodewedge.decode_action").AddCategory("com.datalogic.decodewedge.decode_category");
            Assert.Equal(1, app.Host.Deliver(intent.PutExtra("com.datalogic.decode.intentwedge.barcode_string", "0123456789ABCDEF")));
            app.Host.Loop.Settle();

            Assert.Equal("0123456789ABCDEF", scanned);
        }

        [Fact]
        public void SettingsCorrectAnInvalidPasswordAfterTheDialog()
        {
            app.Host.Loop.Invoke(() => Locate.ViewModel<MainViewModel>().ShowSettingsCommand.Execute(null));
            app.Host.Loop.Settle();
            var settings = Locate.ViewModel<SettingsViewModel>();

            app.Host.Loop.Invoke(() =>
            {
                settings.Password = "12zz";
                settings.ValidatePasswordCommand.Execute(null);
            });
            app.Host.Loop.Settle();
            Assert.Contains(app.Output, line => line.Contains("Password Invalid"));
            Assert.Equal("12zz", settings.Password);

            app.Host.Answer(1);
            app.Host.Loop.Settle();
            Assert.Equal("87654321", settings.Password);
            app.Host.Back();
        }

        [Fact]
        public void BluetoothWarningFollowsThePermissionAnswer()
        {
            var main = Locate.ViewModel<MainViewModel>();
            app.Host.AnswerPermissions(false);
            app.Host.Loop.Settle();
            Assert.True(main.IsBTWarningRequired);

            // Back in the foreground the app explains the refusal and asks again.
            app.Host.Pause();
            app.Host.Resume();
            app.Host.Answer(1);
            app.Host.AnswerPermissions(true);
            app.Host.Loop.Settle();
            Assert.False(main.IsBTWarningRequired);
        }

        [Fact]
        public void HelpShowsTheHelpFileFromTheAssets()
        {
            app.Host.Loop.Invoke(() => Locate.ViewModel<MainViewModel>().ShowHelpCommand.Execute(null));
            Assert.True(SpinWait.SpinUntil(() => Locate.ViewModel<HelpViewModel>().WebViewSource != null, 5000));
            app.Host.Loop.Settle();
            string page = app.Host.Screen.Render();
            app.Host.Back();

            Assert.Contains("=== Help ===", page);
            Assert.Contains("web view: file:///android_asset/", page);
            Assert.Contains("Scan a barcode, hold one RFID tag near the reader", page);
        }

        [Fact]
        public void ConnectedReaderIsReconnectedAfterTheAppSleeps()
        {
            Settings.UseReaderExclusively = false;
            var main = Locate.ViewModel<MainViewModel>();
            var connect = Locate.ViewModel<ConnectViewModel>();
            app.Host.Loop.Invoke(() => main.ChangeReaderCommand.Execute(null));
            Assert.True(SpinWait.SpinUntil(() => connect.AvailableReaders.Count > 0, 5000));
            app.Host.Loop.Invoke(() => connect.SelectedReader = connect.AvailableReaders.Single(r => r.Transport == StandInReaders.Bluetooth));
            Assert.True(SpinWait.SpinUntil(() => main.Information.IsConnected, 5000));
            app.Host.Loop.Settle();
            Assert.Equal("1128-000421", main.ConnectedReaderMessage);

            app.Host.Pause();
            app.Host.Loop.Settle();
            Assert.Equal("No Reader Connected", main.ConnectedReaderMessage);
            app.Host.Resume();
            Assert.True(SpinWait.SpinUntil(() => main.Information.IsConnected, 5000));
            Assert.Equal("1128-000421", main.ConnectedReaderMessage);
        }

        public class StartedApp : IDisposable
        {
            public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();

            public StartedApp()
            {
                StandInReaders.Register(false);
                // The Bluetooth permission request stays open for the permission test to answer.
                Host = AndroidHost.Start(new[] { "com.datalogic.scan" }, null, Output.Enqueue);
                FirstPage = Host.Screen.Render();
            }

            public AndroidHost Host { get; }

            public string FirstPage { get; }

            // Sends the app to the background so its timers stop for the tests after these.
            public void Dispose() => Host.Pause();
        }
    }
}
