using System;
using System.Collections.Concurrent;
using Android.Content;
using Common.ViewModels;
using GalaSoft.MvvmLight.Ioc;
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

        public class StartedApp : IDisposable
        {
            public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();

            public StartedApp()
            {
                StandInReaders.Register(false);
                Host = AndroidHost.Start(new[] { "com.datalogic.scan" }, true, Output.Enqueue);
                FirstPage = Host.Screen.Render();
            }

            public AndroidHost Host { get; }

            public string FirstPage { get; }

            // Sends the app to the background so its timers stop for the tests after these.
            public void Dispose() => Host.Pause();
        }
    }
}
