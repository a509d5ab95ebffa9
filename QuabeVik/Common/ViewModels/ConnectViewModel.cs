/*
 * Fills AvailableReaders when the page is shown. Setting SelectedReader to a reader connects it
 * off the UI thread and goes back one page on success. Work that touches bound properties or
 * navigation is posted to the main thread through the dispatcher. Connection-state events from the
 * manager refresh ConnectedReaderName, so the name updates even when another component connects or
 * disconnects.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;

namespace Common.ViewModels
{
    /// <summary>
    /// Lists the available readers; picking one connects it and returns to the previous page.
    /// </summary>
    public class ConnectViewModel : ViewModelBase, ILifeCycle
    {
        private readonly INavigationService navigator;
        private readonly IReaderConnectionManager connectionManager;
        private readonly IDispatcher dispatcher;
        private INamedReader selectedReader;

        public static string NavigationKey => "ConnectPage";

        public ConnectViewModel(INavigationService navigator, IReaderConnectionManager connectionManager, IDispatcher dispatcher)
        {
            this.navigator = navigator;
            this.connectionManager = connectionManager;
            this.dispatcher = dispatcher;
            // State changes can arrive on any thread, so the PropertyChanged notification is
            // posted to the main thread.
            connectionManager.ConnectionStateChanged += (sender, e) =>
                dispatcher.BeginInvokeOnMainThread(() => RaisePropertyChanged(nameof(ConnectedReaderName)));
            DisconnectCommand = new RelayCommand(() => connectionManager.Disconnect());
        }

        public ObservableCollection<INamedReader> AvailableReaders { get; } = new ObservableCollection<INamedReader>();

        /// <summary>
        /// Shows "None" when there is no connected reader.
        /// </summary>
        public string ConnectedReaderName => connectionManager.ConnectedReader?.DisplayName ?? "None";

        public ICommand DisconnectCommand { get; private set; }

        public INamedReader SelectedReader
        {
            get { return selectedReader; }
            set
            {
                // Set returns true only when the value changes. Reselecting the current reader
                // therefore does not reconnect it, and clearing the selection to null never
                // connects.
                if (Set(ref selectedReader, value) && value != null)
                {
                    Connect(value);
                }
            }
        }

        private async void Connect(INamedReader reader)
        {
            try
            {
                // If the connection fails, the exception is caught below, because an exception
                // escaping an async void method would crash the app.
                await Task.Run(() => connectionManager.ConnectAsync(reader));
            }
            catch (Exception)
            {
                // The page stays, so that another reader can be picked
                return;
            }
            // Navigation back happens only after ConnectAsync has completed without throwing.
            dispatcher.BeginInvokeOnMainThread(() => navigator.GoBack());
        }

        public async void Shown()
        {
            // Clearing the selection on every show lets the user pick the same reader again after
            // returning to this page.
            SelectedReader = null;
            var readers = await Task.Run(() => connectionManager.ListAvailableReadersAsync());
            // The list is rebuilt on the main thread because the UI observes the
            // ObservableCollection.
            dispatcher.BeginInvokeOnMainThread(() =>
            {
                AvailableReaders.Clear();
                foreach (var reader in readers)
                {
                    AvailableReaders.Add(reader);
                }
            });
        }

        public void Hidden()
        {
        }
    }
}
