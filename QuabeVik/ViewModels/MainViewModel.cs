/*
 * Backs the main tag-writing page. It combines reader connection state from ReaderInformation and
 * reconnect callbacks into header text and subtitle visibility. It mirrors the TagWriter's
 * operating state into two mutually exclusive highlight flags and its busy state into revert
 * availability. Three navigation commands open the connect, settings and help pages, but only when
 * the writer is not busy. Shown and Hidden switch the writer on and off, and Shown reloads its
 * configuration from settings.
 */
using System;
using System.Windows.Input;
using Common.Models;
using Common.Services;
using Common.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Models;
using QuabeVik.Core.Services;
using TechnologySolutions.Rfid.AsciiProtocol.Commands;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;
using TagWriter = QuabeVik.Core.Services.TagWriter;

namespace QuabeVik.ViewModels
{
    public class MainViewModel : ViewModelBase, ILifeCycle
    {
        private INavigationService navigator;
        private IRecurringTimerService timerService;

        private QuabeVik.Core.ISoundPlayer soundPlayer;

        private ReaderChangeNotification readerNotification;
        /// <summary>
        /// Set only by the reader-change callbacks and read by ConnectedReaderMessage and
        /// ReaderInstructionMessage.
        /// </summary>
        private bool isReconnecting;
        private string reconnectingReaderName;

        private AppRuntimePermissions appRuntimePermissions;

        public string AppVersion { get; private set; }

        public string AppBuild { get; private set; }

        /// <summary>
        /// Computed on every read. Its change notification is relayed from the permissions object
        /// by AppRuntimePermissions_PropertyChanged.
        /// </summary>
        public bool IsBTWarningRequired
        { 
            get { return !appRuntimePermissions.IsBluetoothAllowed; }
        }

        /// <summary>
        /// Becomes true when a write starts while the subtitle is showing. Only an Information
        /// property change clears it, so the subtitle stays hidden across later writes until reader
        /// information changes.
        /// </summary>
        private bool hideSubtitle = false;

        public MainViewModel(INavigationService navigator, ReaderInformation information, IRecurringTimerService timerService, TagWriter writer, QuabeVik.Core.ISoundPlayer soundPlayer, IAppVersion appVersion, AppRuntimePermissions permissions)
        {
            this.navigator = navigator;
            this.timerService = timerService;

            TagWriter = writer;
            TagWriter.PropertyChanged += TagWriter_PropertyChanged;
            
            ChangeReaderCommand = new RelayCommand(ChangeReader, false);
            ShowSettingsCommand = new RelayCommand(ShowSettings, false);
            ShowHelpCommand = new RelayCommand(ShowHelp, false);
            this.Information = information;
            // Any change to reader information refreshes the message texts and shows the subtitle
            // again.
            this.Information.PropertyChanged += (sender, e) =>
            {
                this.RaisePropertyChanged(nameof(ConnectedReaderMessage));
                hideSubtitle = false;
                this.RaisePropertyChanged(nameof(IsSubtitleVisible));
                this.RaisePropertyChanged(nameof(ReaderInstructionMessage));
            };

            // The callbacks handle, in order, opened, closed and reconnecting. The opened callback
            // clears the reconnect state without raising the derived text properties. A
            // reconnecting call with a null reader ends the reconnect state.
            readerNotification = new ReaderChangeNotification(
                versionCommand =>
                {
                    // Opened notification.
                    IsReconnecting = false;
                    reconnectingReaderName = null;
                },
                () =>
                {
                    // Closed notification
                    IsReconnecting = false;
                    reconnectingReaderName = null;
                    this.RaisePropertyChanged(nameof(ConnectedReaderMessage));
                    this.RaisePropertyChanged(nameof(IsSubtitleVisible));
                    this.RaisePropertyChanged(nameof(ReaderInstructionMessage));
                },
                reader =>
                {
                    // Reconnecting notification
                    IsReconnecting = reader != null;
                    reconnectingReaderName = reader?.DisplayName;
                    this.RaisePropertyChanged(nameof(ConnectedReaderMessage));
                    this.RaisePropertyChanged(nameof(IsSubtitleVisible));
                    this.RaisePropertyChanged(nameof(ReaderInstructionMessage));
                });
                
            this.soundPlayer = soundPlayer;

            // This command has no can-execute check. Availability is exposed separately through
            // CanRevertLastTag.
            RevertCommand = new RelayCommand(TagWriter.RevertTagAsync);

            // Falls back to a placeholder when appVersion or its result is null. For example, a
            // version of 1.2.3 gives "v1.2.3", and a missing service gives "v?.?.?".
            AppVersion = $"v{appVersion?.GetVersion() ?? "?.?.?"}";
            AppBuild = $"({appVersion?.GetBuild() ?? "?.?.?"})";

            appRuntimePermissions = permissions;
            appRuntimePermissions.PropertyChanged += AppRuntimePermissions_PropertyChanged;
        }

        void AppRuntimePermissions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AppRuntimePermissions.IsBluetoothAllowed))
            {
                this.RaisePropertyChanged(nameof(IsBTWarningRequired));
            }
        }

        private void TagWriter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(TagWriter.OperatingState)))
            {
                // Any other state leaves both highlight flags as they were.
                switch (TagWriter.OperatingState)
                {
                    case TagWriter.State.WaitingForSourceData:
                        DataEntryFieldHighlighted = true;
                        RfidTargetFieldHighlighted = false;
                        break;
                    case TagWriter.State.WaitingForTargetTag:
                        DataEntryFieldHighlighted = false;
                        RfidTargetFieldHighlighted = true;
                        break;
                    default:
                        break;
                }
            }
            else if (e.PropertyName == nameof(TagWriter.IsBusy))
            {
                this.RaisePropertyChanged(nameof(CanRevertLastTag));
                
                // Hides the subtitle when the writer becomes busy while it is visible, and never
                // shows it again from here.
                if (IsSubtitleVisible && TagWriter.IsBusy) {
                    hideSubtitle = true;
                    this.RaisePropertyChanged(nameof(IsSubtitleVisible));
                }
            }
        }

        public ICommand ChangeReaderCommand { get; private set; }

        public ICommand ShowSettingsCommand { get; private set; }

        public ICommand ShowHelpCommand { get; private set; }

        public ReaderInformation Information { get; private set; }

        /// <summary>
        /// Order of precedence: the name of the reader being reconnected, unless it equals the
        /// literal checked below; then the connected serial number; then a fixed fallback. For
        /// example, with no reconnect and an empty serial, the result is "No Reader Connected".
        /// </summary>
        public string ConnectedReaderMessage
        {
            get
            {
                if (IsReconnecting && reconnectingReaderName != "CYNENIA Reader")
                {
                    return reconnectingReaderName;
                }
                else if (!string.IsNullOrEmpty(Information.SerialNumber))
                {
                    return Information.SerialNumber;
                }
                else
                {
                    return "No Reader Connected";
                }
            }
        }

        public bool IsSubtitleVisible
        {
            get { return Information.IsConnected && !hideSubtitle; }
        }
        
        /// <summary>
        /// When disconnected, the text depends on whether a reconnect is in progress. When
        /// connected, it always offers change or disconnect.
        /// </summary>
        public string ReaderInstructionMessage
        {
            get
            {
                if (!Information.IsConnected)
                {
                    return IsReconnecting ? "Reconnecting, please wait..." : "Tap here to select a reader";
                }
                else
                {
                    return "Tap here to change or disconnect";
                }
            }
        }

        public ICommand RevertCommand { get; private set; }
        
        /// <summary>
        /// Does nothing if the connect page is already current or a write is in progress. The tap
        /// sound plays only when navigation actually happens.
        /// </summary>
        public void ChangeReader()
        {
            if (navigator.CurrentPageKey != ConnectViewModel.NavigationKey && !TagWriter.IsBusy) {
                soundPlayer.PlayEmbeddedResource("QuabeVik.Core.Sounds.tap.wav");
                
                navigator.NavigateTo(ConnectViewModel.NavigationKey);
            }
        }
        
        public void ShowSettings()
        {
            if (navigator.CurrentPageKey != SettingsViewModel.NavigationKey && !TagWriter.IsBusy) {
                soundPlayer.PlayEmbeddedResource("QuabeVik.Core.Sounds.tap.wav");
                
                navigator.NavigateTo(SettingsViewModel.NavigationKey);
            }
        }
        
        public void ShowHelp()
        {
            if (navigator.CurrentPageKey != HelpViewModel.NavigationKey && !TagWriter.IsBusy) {
                soundPlayer.PlayEmbeddedResource("QuabeVik.Core.Sounds.tap.wav");
                
                navigator.NavigateTo(HelpViewModel.NavigationKey);
            }
        }
        
        public bool IsReconnecting
        {
            get { return isReconnecting; }
            // Set raises a change notification only when the value differs.
            private set { Set(ref isReconnecting, value); }
        }

        private TagWriter tagWriter;
        public TagWriter TagWriter
        {
            get { return tagWriter; }
            private set { Set(ref tagWriter, value); }
        }

        private bool dataEntryFieldHighlighted;
        public bool DataEntryFieldHighlighted
        {
            get 
            {
                return dataEntryFieldHighlighted;
            }
            set
            {
                // The two highlight setters update each other. Set returns false once a value is
                // unchanged, which stops the recursion. For example, with the data flag false and
                // the target flag true, setting data to true sets target to false, which tries to
                // set data to true again, finds no change, and stops.
                if (Set(ref dataEntryFieldHighlighted, value))
                {
                    RfidTargetFieldHighlighted = !value;
                }
            }
        }

        private bool rfidTargetFieldHighlighted;
        public bool RfidTargetFieldHighlighted
        {
            get
            {
                return rfidTargetFieldHighlighted;
            }
            set
            {
                if (Set(ref rfidTargetFieldHighlighted, value))
                {
                    DataEntryFieldHighlighted = !value;
                }
            }
        }

        /// <summary>
        /// Refreshed when the writer's IsBusy changes and each time the page is shown.
        /// </summary>
        public bool CanRevertLastTag
        {
            get { return TagWriter.CanRevertLastOperation; }
        }

        /// <summary>
        /// Writing is permanent only when both locking and permalocking are enabled in settings.
        /// </summary>
        public bool IsTagWritingPermanent
        {
            get { return Settings.UseLocking && Settings.UsePermalocking; }
        }

        /// <summary>
        /// Rebuilds the writer configuration from settings each time the page appears, so settings
        /// changed while it was hidden take effect.
        /// </summary>
        public void Shown()
        {
            TagWriter.IsEnabled = true;
            TagWriter.Configuration = TagWriterConfiguration.CreateFromSettings();

            // Refresh to show changes to the settings.
            this.RaisePropertyChanged(nameof(IsTagWritingPermanent));
            this.RaisePropertyChanged(nameof(CanRevertLastTag));
        }

        public static string NavigationKey => "MainPage";

        /// <summary>
        /// The writer stays disabled while the page is hidden, until Shown enables it again.
        /// </summary>
        public void Hidden()
        {
            TagWriter.IsEnabled = false;
        }
    }
}
