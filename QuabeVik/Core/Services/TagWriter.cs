using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GalaSoft.MvvmLight;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Models;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Commands;

namespace QuabeVik.Core.Services
{
    /// <summary>
    /// Writes an EPC using a source Barcode or RFID Barcode
    /// </summary>
    public class TagWriter : ObservableObject
    {
        /// <summary>
        /// Enumberable type reflecting all the posible states
        /// </summary>
        public enum State
        {
            [Display(Description = "Uninitialised")]
            Uninitialised,
            [Display(Description = "There is no Reader connected")]
            ReaderNotConnected,
            [Display(Description = "The Reader has no Barcode Scanner")]
            ReaderHasNoBarcodeScanner,
            [Display(Description = "Waiting for the Source data")]
            WaitingForSourceData,
            [Display(Description = "Waiting for the Target tag")]
            WaitingForTargetTag,
            [Display(Description = "Reading fromn the Target tag")]
            ReadingTargetTag,
            [Display(Description = "Writing the new EPC to the Target tag")]
            WritingTargetTag,
            [Display(Description = "Locking the EPC of the Target tag")]
            LockingTargetTag
        }

        /// <summary>
        /// Backing for <see cref="OperatingState"/>
        /// </summary>
        private State operatingState;
        /// <summary>
        /// Current operating state
        /// </summary>
        public State OperatingState
        {
            get { return operatingState; }
            private set { Set(ref operatingState, value); }
        }

        /// <summary>
        /// Backing for <see cref="IsEnabled"/>
        /// </summary>
        private bool isEnabled;
        /// <summary>
        /// Should the Tag Write process be activated
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // Reset only when the flag actually changes to false. Enabling it configures the
                // trigger again, turning its reports back on.
                if (Set(ref isEnabled, value) && !isEnabled)
                {
                    serialQueue.DispatchAsync(() =>
                    {
                        if (readerNotification.IsConnected ?? false)
                        {
                            ResetToStartState();
                        }
                        else
                        {
                            ResetToDisconnectedState();
                        }
                    });
                }
                else if (isEnabled)
                {
                    ConfigureTriggerAsync();
                }
            }
        }

        /// <summary>
        /// Backing for <see cref="IsBusy"/>
        ///</summary>
        private bool busy;
        /// <summary>
        /// Is the Tag Writer performing an action
        /// </summary>
        public bool IsBusy
        {
            get { return busy; }
            set { Set(ref busy, value); }
        }

        /// <summary>
        /// Backing for <see cref="SourceData"/>
        /// </summary>
        private string sourceData;
        /// <summary>
        /// Data read from the Barcode
        /// </summary>
        public string SourceData
        {
            get { return sourceData; }
            private set { Set(ref sourceData, value); }
        }

        /// <summary>
        /// Backing for <see cref="TargetTagEpc"/>
        /// </summary>
        private string targetTagEpc;
        /// <summary>
        /// EPC of the Target tag
        /// </summary>
        public string TargetTagEpc
        {
            get
            {
                if (string.IsNullOrEmpty(targetTagEpc))
                {
                    return "Target tag EPC goes here";
                }
                return targetTagEpc;
            }
            set { Set(ref targetTagEpc, value); }
        }

        /// <summary>
        /// Backing for <see cref="InstructionMessage"/>
        /// </summary>
        private string instructionMessage = "Follow these Instructions...";
        /// <summary>
        /// Instructions that the user should follow next
        /// </summary>
        public string InstructionMessage
        {
            get { return instructionMessage; }
            private set { Set(ref instructionMessage, value); }
        }

        /// <summary>
        /// Backing for <see cref="ResultMessage"/>
        /// </summary>
        private string resultMessage = "No results yet";
        /// <summary>
        /// Outcome of the last operation
        /// </summary>
        public string ResultMessage
        {
            get { return resultMessage; }
            private set { Set(ref resultMessage, value); }
        }

        /// <summary>
        /// Backing field for <see cref="WasLastOperationSuccessful"/>
        /// </summary>
        private bool wasLastOperationSuccessful;

        /// <summary>
        /// Was the last operation successful?
        /// </summary>
        public bool WasLastOperationSuccessful
        {
            get
            {
                return wasLastOperationSuccessful;
            }

            private set
            {
                Set(ref wasLastOperationSuccessful, value);
            }
        }

        /// <summary>
        /// Is the ability to revert the last target EPC written?
        /// </summary>
        public bool CanRevertLastOperation
        {
            get;
            private set;
        }

        /// <summary>
        /// Backing for <see cref="Configuration"/>
        /// </summary>
        private TagWriterConfiguration configuration;
        /// <summary>
        /// Configuration for the Tag Writer
        /// </summary>
        public TagWriterConfiguration Configuration
        {
            get
            {
                return this.configuration;
            }
            set
            {
                // Assigning a new configuration replaces the encoder and copies every optional
                // setting it supports, so settings are kept only through Configuration.
                if (Set(ref this.configuration, value))
                {
                    this.Encoder = TagEncoderFactory.GetInstance(configuration.Encoding);

                    if (this.Encoder is IMultiInput multiInput)
                    {
                        multiInput.IsMultiInputEnabled = this.Configuration.IsMultiInputEnabled;
                        multiInput.InputSeparator = this.Configuration.InputSeparator;
                    }
                    if (this.Encoder is IPaddedInput paddedInput)
                    {
                        paddedInput.IsPaddingEnabled = this.Configuration.IsPaddingEnabled;
                        paddedInput.IsLeftPadded = this.Configuration.IsLeftPadded;
                        paddedInput.PadCharacter = this.Configuration.PadCharacter;
                    }
                    if (this.Encoder is IUserSerialisedTagEncoder userSerialised)
                    {
                        userSerialised.IsSerialisationEnabled = this.Configuration.AppendSerialNumber;
                    }
                    if (this.Encoder is IEpcGlobalFiltered filteredTag)
                    {
                        filteredTag.TagFilterValue = this.Configuration.FilterValue;
                    }

                    // The reset is queued on serialQueue after the encoder is replaced, so it uses
                    // the new encoder's instruction and input count.
                    serialQueue.DispatchAsync(() =>
                    {
                        if (readerNotification.IsConnected ?? false)
                        {
                            ResetToStartState();
                        }
                        else
                        {
                            ResetToDisconnectedState();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Backing for <see cref="Encoder"/>
        /// </summary>
        private ITagEncoder encoder;
        /// <summary>
        /// Gets the current <see cref="ITagEncoder"/>
        /// </summary>
        public ITagEncoder Encoder
        {
            get
            {
                return this.encoder;
            }
            private set
            {
                if (Set(ref this.encoder, value))
                {
                    RaisePropertyChanged(nameof(InstructionMessage));
                    ResultMessage = "";
                }
            }
        }

        /// <summary>
        /// The <see cref="IAsciiCommander"/> that controls the reader.
        /// </summary>
        private IAsciiCommander commander;

        /// <summary>
        /// Responsible for handling the change in switch state
        /// </summary>
        private SwitchAsynchronousResponder switchResponder;

        /// <summary>
        /// Backing for <see cref="BarcodeScanner"/>
        /// </summary>
        private IBarcodeScanner barcodeScanner;
        /// <summary>
        /// Current <see cref="IBarcodeScanner"/>
        /// </summary>
        private IBarcodeScanner BarcodeScanner
        {
            get
            {
                return barcodeScanner;
            }
            set
            {
                if (barcodeScanner != value)
                {
                    if (barcodeScanner != null)
                    {
                        barcodeScanner.BarcodeScanned -= BarcodeScanner_BarcodeScanned;
                    }
                    barcodeScanner = value;
                    if (barcodeScanner != null)
                    {
                        barcodeScanner.BarcodeScanned += BarcodeScanner_BarcodeScanned;
                    }
                }
            }
        }

        /// <summary>
        /// The default <see cref="CyneniaBarcodeScanner"/>
        /// </summary>
        private IBarcodeScanner defaultBarcodeScanner;
        /// <summary>
        /// Optional <see cref="IBarcodeScanner"/> inversion of control
        /// </summary>
        private IHostBarcodeScanner hostBarcodeScanner;

        /// <summary>
        /// Service to notify the current connection state
        /// </summary>
        private Common.Services.ReaderChangeNotification readerNotification;

        /// <summary>
        /// Serial dispatch queue for controlling the reader
        /// </summary>
        private Dispatch.SerialQueue serialQueue;

        /// <summary>
        /// Notional message to show when there is no barcode scanner
        /// </summary>
        private const string sNoBarcodeErrorMessage = "No Barcode Scanner found!";

        /// <summary>
        /// The number of pending Barcode scans
        /// </summary>
        private int pendingBarcodeCount;

        /// <summary>
        /// Plays chimes
        /// </summary>
        private ISoundPlayer soundPlayer;

        /// <summary>
        /// The command that is used to undo the last Lock operation
        /// </summary>
        private LockTransponderCommand revertLockCommand;

        /// <summary>
        /// The command that is used to undo the last Password write operation
        /// </summary>
        private WriteTransponderCommand revertPasswordWriteCommand;

        /// <summary>
        /// The command that is used to undo the last EPC write operation
        /// </summary>
        private WriteTransponderCommand revertEpcWriteCommand;

        /// <summary>
        /// Set to true after a successful revert command
        /// </summary>
        private bool revertCommandSuccessful;

        /// <summary>
        /// The most words written by the latest write operation
        /// </summary>
        private int mostWordsWritten;

        /// <summary>
        /// Information about the connected reader
        /// </summary>
        private Common.Models.ReaderInformation readerInformation;

        /// <summary>
        /// The Target TAG must be over this RSSI
        /// </summary>
        private const int MinimumRSSIThreshold = -62;

        /// <summary>
        /// The difference in RSSI between the two strongest RSSIs when there are multiple Transpoders
        /// </summary>
        private const int MinimumTopRankedPairRSSIDifference = 30;

        /// <summary>
        /// Constructs a new <see cref="TagWriter"/>
        /// </summary>
        /// <param name="commander">The ascii commander</param>
        /// <param name="switchResponder">The switch asynchronous responder</param>
        /// <param name="hostBarcodeScanner">An inversion of control barcode scanner</param>
        /// <param name="readerInfo">Reader information such as whether it has a Barcode scanner</param>
        /// <param name="soundPlayer"></param>
        public TagWriter(IAsciiCommander commander, SwitchAsynchronousResponder switchResponder, IHostBarcodeScanner hostBarcodeScanner, Common.Models.ReaderInformation readerInfo, Dispatch.SerialQueue serialQueue, ISoundPlayer soundPlayer)
        {
            this.serialQueue = serialQueue;

            OperatingState = State.Uninitialised;

            readerNotification = new Common.Services.ReaderChangeNotification(
                (versionCommand) =>
                {
                    try
                    {
                        // A failed initialisation leaves the state as it was before and shows
                        // the error.
                        InitialiseDevice();
                        ResetToStartState();
                    }
                    catch (Exception ex)
                    {
                        ResultMessage = ex.Message;
                        WasLastOperationSuccessful = false;
                    }
                },
                () => ResetToDisconnectedState(),
                null);

            this.commander = commander;
            this.switchResponder = switchResponder;

            this.switchResponder.SwitchStateChanged += SwitchResponder_SwitchStateChanged;

            this.hostBarcodeScanner = hostBarcodeScanner;
            defaultBarcodeScanner = new CyneniaBarcodeScanner(commander);
            BarcodeScanner = defaultBarcodeScanner;

            readerInformation = readerInfo;

            IsBusy = false;

            // Configuration must be set before ResetToDisconnectedState and the scanner wiring,
            // because it creates the Encoder that the reset paths use.
            Configuration = new TagWriterConfiguration();

            WasLastOperationSuccessful = true;
            ResultMessage = "";
            CanRevertLastOperation = false;

            ResetToDisconnectedState();

            this.soundPlayer = soundPlayer;
            this.soundPlayer.Volume = 1.0;
        }

        /// <summary>
        /// Initialises the reader to break established behaviour if necessary
        /// </summary>
        public void InitialiseDevice()
        {
            if (readerNotification.IsConnected ?? false)
            {
                var resetInventoryCommand = new InventoryCommand();
                resetInventoryCommand.UseAlert = TriState.NO;
                // An inventory targeting B with the alert off, then a reset with no action,
                // returns the reader to default inventory parameters.
                resetInventoryCommand.QueryTarget = QueryTarget.B;
                commander.Execute(resetInventoryCommand);

                resetInventoryCommand.UseAlert = null;
                resetInventoryCommand.QueryTarget = null;
                resetInventoryCommand.ResetParameters = true;
                resetInventoryCommand.TakeNoAction = true;
                commander.Execute(resetInventoryCommand);

                var resetBarcodeCommand = new BarcodeCommand();
                resetBarcodeCommand.ResetParameters = true;
                resetBarcodeCommand.TakeNoAction = true;
                commander.Execute(resetBarcodeCommand);
            }
        }

        /// <summary>
        /// Ensures that the Trigger is configured for Asynchronous notifications for Target and the <see cref="BarcodeScanner"/> is back on
        /// </summary>
        /// <remarks>To be run on serialQueue</remarks>
        private void ConfigureTriggerAsync()
        {
            serialQueue.DispatchAsync(() =>
            {
                try
                {

                    ConfigureTrigger();
                }
                catch (Exception)
                {
                    serialQueue.DispatchAsync(() =>
                    {
                        ResetToDisconnectedState();
                    });
                }
            });
        }

        /// <summary>
        /// Ensures that the Trigger is configured for Asynchronous notifications for Target and the <see cref="BarcodeScanner"/> is back on
        /// </summary>
        /// <remarks>To be run on serialQueue</remarks>
        private void ConfigureTrigger()
        {
            if (readerNotification.IsConnected ?? false)
            {
                // Configure the switch for Asynchronous notifications but turn on ONLY if Enabled
                var switchActionCommand = new SwitchActionCommand();
                switchActionCommand.ResetParameters = true;
                switchActionCommand.SinglePressAction = SwitchAction.NONE;
                switchActionCommand.DoublePressAction = SwitchAction.NONE;
                // Asynchronous switch reports are turned on only while IsEnabled is true, so a
                // disabled writer gets no trigger events.
                switchActionCommand.AsynchronousReportingEnabled = IsEnabled ? TriState.YES : TriState.NO;
                try
                {
                    commander.Execute(switchActionCommand);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Resets <see cref="Encoder"/> and resets the UI instructions
        /// </summary>
        private void ResetToStartState()
        {
            if (hostBarcodeScanner != null)
            {
                BarcodeScanner = hostBarcodeScanner;
            }
            else
            {
                BarcodeScanner = defaultBarcodeScanner;
            }
            BarcodeScanner.IsEnabled = true;
            var isConnectedToReaderWithBarcodeScanner = (hostBarcodeScanner != null) || readerInformation.HasScanner;
            OperatingState = isConnectedToReaderWithBarcodeScanner ? State.WaitingForSourceData : State.ReaderHasNoBarcodeScanner;
            ConfigureTriggerAsync(); // Ensures that the trigger is back on
            Encoder.TargetTag = null;
            TargetTagEpc = null;
            SourceData = "Source Data goes here...";
            InstructionMessage = isConnectedToReaderWithBarcodeScanner ? Encoder.SourceInstruction : "Connect a Reader with a Barcode Scanner";
            if (isConnectedToReaderWithBarcodeScanner)
            {
                // Clear the error message if there is now a BarcodeScanner
                if (ResultMessage == sNoBarcodeErrorMessage)
                {
                    ResultMessage = "";
                }
            }
            else
            {
                // No Barcode Scanner
                ResultMessage = sNoBarcodeErrorMessage;
                WasLastOperationSuccessful = false;
            }

            // Work out if we (still?) have a multi input encoder configured
            if (Encoder is IMultiInput multiInputEncoder)
            {
                // With multi-input enabled the countdown starts at InputCount. Otherwise one
                // barcode completes the source.
                pendingBarcodeCount = (multiInputEncoder.IsMultiInputEnabled) ? multiInputEncoder.InputCount : 1;
            }
            else
            {
                pendingBarcodeCount = 1;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Schedules for <see cref="ResetToStartState"/> to run on the <see cref="serialQueue"/>
        /// </summary>
        private void ResetToStartStateAsync()
        {
            serialQueue.DispatchAsync(() =>
            {
                ResetToStartState();
            });
        }

        /// <summary>
        /// Disables writing and resets the UI instructions
        /// </summary>
        private void ResetToDisconnectedState()
        {
            BarcodeScanner.IsEnabled = false;
            IsBusy = false;
            OperatingState = State.ReaderNotConnected;
            InstructionMessage = "Connect a CYNENIA Reader to begin ";
        }

        /// <summary>
        /// Responds the Scanning of a Barcode either for instance the Source data or the Temporary EPC
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void BarcodeScanner_BarcodeScanned(object sender, BarcodeEventArgs e)
        {
            if (IsEnabled)
            {
                switch (OperatingState)
                {
                    case State.WaitingForSourceData:
                        // Check for Encoders requiring multiple codes
                        if (Encoder is IMultiInput multiInputEncoder && (multiInputEncoder.IsMultiInputEnabled))
                        {
                            // Work out how to handle when we have the correct number of barcodes
                            if (pendingBarcodeCount == multiInputEncoder.InputCount)
                            {
                                // The first barcode
                                SourceData = e.Barcode;
                                WasLastOperationSuccessful = true;
                                ResultMessage = "";
                            }
                            else
                            {
                                // Append the barcode
                                SourceData = multiInputEncoder.Join(SourceData, e.Barcode);
                            }

                            // Work out if we've got as many barcodes as we need
                            pendingBarcodeCount--;
                            if (pendingBarcodeCount <= 0)
                            {
                                // All the necessary barcodes have been scanned so give them to the Encoder
                                Encoder.SourceData = SourceData;
                            }
                            else
                            {
                                // Still waiting for more Barcodes
                                InstructionMessage = string.Format("{0} ({1})", Encoder.SourceInstruction, (multiInputEncoder.InputCount - pendingBarcodeCount + 1));
                            }
                        }
                        else
                        {
                            // Encoding using the source data from a single Barcode
                            Encoder.SourceData = e.Barcode;
                            SourceData = Encoder.SourceData;
                            pendingBarcodeCount = 0;
                        }

                        // Check that all the necessary barcodes have been scanned.
                        if (pendingBarcodeCount == 0)
                        {
                            // Proceed on
                            if (Encoder.IsSourceDataValid)
                            {
                                IsBusy = true;
                                WasLastOperationSuccessful = true;
                                ResultMessage = "";
                                OperatingState = State.WaitingForTargetTag;
                                if (Configuration.UseTemporaryEpcBarcode)
                                {
                                    InstructionMessage = "Scan RFID Barcode";
                                }
                                else
                                {
                                    InstructionMessage = "Isolate Target Tag then pull trigger";
                                    ConfigureTriggerAsync();   // Ensures that the trigger is back on
                                }
                            }
                            else
                            {
                                // Restart the process
                                WasLastOperationSuccessful = false;
                                ResultMessage = Encoder.ErrorMessage;
                                BadSourceErrorAlertAsync();
                                ResetToStartStateAsync();
                            }
                        }
                        break;

                    case State.WaitingForTargetTag:
                        try
                        {
                            // The temporary EPC must be hex and whole words long before it is used
                            // as a select mask.
                            if (HexValidator.IsValidAndWordAligned(e.Barcode))
                            {
                                Encoder.TargetTag = new TargetTransponder() { Epc = e.Barcode };
                                TargetTagEpc = e.Barcode;
                                WriteDataToTagAsync();
                            }
                            else
                            {
                                // An Invalid Temporary EPC scanned
                                WasLastOperationSuccessful = false;
                                ResultMessage = "Invalid Temporary EPC";
                                BadTargetErrorAlertAsync();
                                ResetToStartStateAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            WasLastOperationSuccessful = false;
                            ResultMessage = "Exception: " + ex.Message;
                            ErrorAlertAsync();
                            ResetToStartStateAsync();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Responds to a change in the state of the Bluetooth pull-trigger
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwitchResponder_SwitchStateChanged(object sender, SwitchStateEventArgs e)
        {
            switch (OperatingState)
            {
                case State.WaitingForSourceData:
                    // Control the barcode whilst awaiting Source data
                    ControlBarcodeScanner(e.State);
                    break;

                case State.WaitingForTargetTag:
                    // Control the barcode either for a temporary EPC or write to the Target Tag
                    if (configuration.UseTemporaryEpcBarcode)
                    {
                        ControlBarcodeScanner(e.State);
                    }
                    else
                    {
                        // Without temporary EPC barcodes, a press of the trigger starts the write
                        // and releasing it does nothing.
                        if (e.State == SwitchState.ShortPress || e.State == SwitchState.DoublePress)
                        {
                            WriteDataToTagAsync();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Instruct the barcode scanner inline with the switch state
        /// </summary>
        /// <param name="state"></param>
        private void ControlBarcodeScanner(SwitchState state)
        {
            if (state == SwitchState.ShortPress || state == SwitchState.DoublePress)
            {
                serialQueue.DispatchAsync(() =>
                {
                    if (BarcodeScanner != null)
                    {
                        BarcodeScanner.Start();
                    }
                });
            }
            else if (state == SwitchState.Off)
            {
                serialQueue.DispatchAsync(() =>
                {
                    if (BarcodeScanner != null)
                    {
                        BarcodeScanner.Stop();
                    }
                });
            }
        }

        /// <summary>
        /// Writes the <see cref="TagEncoder.EncodedEpc"/> to the <see cref="TagEncoder.TargetTag"/>
        /// </summary>
        /// <remarks>To be run on SerialQueue</remarks>
        private void WriteDataToTagAsync()
        {
            serialQueue.DispatchAsync(() =>
            {
                try
                {
                    // With temporary EPC barcodes the target must have an EPC from the scan, and
                    // an empty one is refused before any radio command runs.
                    if (!Configuration.UseTemporaryEpcBarcode || Encoder.TargetTag.Epc.Length != 0)
                    {
                        OperatingState = State.ReadingTargetTag;
                        InstructionMessage = "";
                        ResultMessage = "Checking Target Tag...";
                        // Any revert data is cleared before the new attempt, so an undo can never
                        // act on a tag from an earlier write.
                        ClearRevertData();

                        var targetIsValid = VerifyTargetTag();
                        if (targetIsValid == null)
                        {
                            WasLastOperationSuccessful = false;
                            BadTargetErrorAlertAsync();
                        }
                        else
                        {
                            OperatingState = State.WritingTargetTag;
                            ResultMessage = "Writing to Target Tag...";

                            Encoder.TargetTag = targetIsValid;
                            TargetTagEpc = targetIsValid.Epc;
                            // The password is passed only when locking, so it is used for the
                            // retry only when the tag may already be locked.
                            WriteEpcToTag(Configuration.UseLocking ? Configuration.Password : null);

                            // Optionally lock the Tag
                            if (WasLastOperationSuccessful && Configuration.UseLocking)
                            {
                                OperatingState = State.LockingTargetTag;
                                ResultMessage = "Locking Target Tag...";
                                // With kill enabled, an empty kill password becomes eight zeros so
                                // LockTag still gets a valid 8-hex-digit value.
                                var killPassword = Configuration.UseKill ? (Configuration.KillPassword.Length > 0 ? Configuration.KillPassword : EpcGlobalValidator.ZeroPassword) : null;
                                LockTag(Configuration.Password, Configuration.UsePermalocking, killPassword);
                            }
                            if (WasLastOperationSuccessful)
                            {
                                var result = string.Format("Tag written:\n{0}", Encoder.EncodedEpc);
                                if (Encoder.EncodedEpc != Encoder.EncodedEpcHex)
                                {
                                    result += "\n" + Encoder.EncodedEpcHex.ToUpper();
                                }
                                ResultMessage = result;
                                // The encoder moves on only after a complete success, which
                                // includes locking when that is configured.
                                Encoder.NextValue();
                                CanRevertLastOperation = true;
                                SuccessfulCompletionAlertAsync();
                            }
                            else
                            {
                                BadTargetErrorAlertAsync();
                            }
                        }
                    }
                    else
                    {
                        WasLastOperationSuccessful = false;
                        ResultMessage = "!!! Temporary RFID EPC invalid! !!!";
                        BadTargetErrorAlertAsync();
                    }

                    // Lower the Trigger counter
                    try
                    {
                        // Waits up to 3000 ms for the trigger to be released, so a held trigger
                        // does not start the next cycle at once.
                        EnsureTriggerReleased(3000.0);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                catch (Exception ex)
                {
                    WasLastOperationSuccessful = false;
                    ResultMessage = ex.Message;
                    ErrorAlertAsync();
                }

                // Restart the process
                ResetToStartState();
            });
        }

        /// <summary>
        /// Clears any revert command data ready for a new write operation
        /// </summary>
        private void ClearRevertData()
        {
            this.revertEpcWriteCommand = null;
            this.revertPasswordWriteCommand = null;
            this.revertLockCommand = null;
        }

        /// <summary>
        /// Repeatedly executes the command the <see cref="succeeded"/> flag turns true up to three times
        /// </summary>
        /// <param name="command">The <see cref="AsciiCommandBase"/></param>
        /// <param name="succeeded">A flag indicating success</param>
        /// <returns>The final determination of success</returns>
        private bool RobustCommandExecution(AsciiCommandBase command, ref bool succeeded)
        {
            int repeatCount = 3;
            // Runs at most three times. Event handlers fired during Execute set the flag through
            // the ref parameter.
            while (!succeeded && repeatCount > 0)
            {
                commander.Execute(command);
                --repeatCount;
                if (succeeded)
                {
                    break;
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Writes data to the tag
        /// </summary>
        /// <returns></returns>
        private bool WriteEpcToTag(string password)
        {
            var targetTag = Encoder.TargetTag;
            var writeCommand = new WriteTransponderCommand();
            writeCommand.ResetParameters = true;
            writeCommand.UseAlert = TriState.NO;
            targetTag.MakeTargetOf(writeCommand, false);

            targetTag.NewEpc = Encoder.EncodedEpcHex;
            // Bit 8 of the PC is tested here and cleared by ModifyPCWordToggleIndicator, since
            // isISO is never passed as true from this class.
            var setTidFlagInNewPc = targetTag.Pc.HasValue && (targetTag.Pc.Value & 0x0100) == 0x0100;
            // NewEpc and Epc are hex strings, so differing lengths mean a different word count and
            // the PC length field must be rewritten with it.
            var adjustPcWordLength = targetTag.NewEpc.Length != targetTag.Epc.Length;
            if (setTidFlagInNewPc || adjustPcWordLength)
            {
                var newPc = targetTag.Pc.Value;
                if (setTidFlagInNewPc)
                {
                    newPc = ModifyPCWordToggleIndicator(newPc);
                }
                if (adjustPcWordLength)
                {
                    // Four hex characters per 16-bit word, so a 24-character EPC gives a length of
                    // 6 words.
                    newPc = ModifyPcWordLength(newPc, targetTag.NewEpc.Length / 4);
                }
                targetTag.NewPc = newPc;

                // Account for the PC word when writing
                writeCommand.Offset = 1;
                // The PC goes first as four uppercase hex digits so the data matches the word
                // layout starting at offset 1.
                writeCommand.Data = targetTag.NewPc.Value.ToString("X4") + targetTag.NewEpc;
            }
            else
            {
                // We are not changing the PC word so no need to write it.
                targetTag.NewPc = null;
                writeCommand.Offset = 2;
                writeCommand.Data = targetTag.NewEpc;
            }
            writeCommand.Bank = Databank.EPC;
            // The length is in words, taken from the hex data at four characters per word.
            writeCommand.Length = writeCommand.Data.Length / 4;
            // Initialise this to false so that the command is attempted at least once
            var targetTagWritten = false;
            string errorMessage = null;
            var isTargetTagLocked = false;
            writeCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
            {
                // Only replies from the tag picked by VerifyTargetTag count. Replies from any
                // other tag in the field are ignored.
                if (e.Transponder.Epc.Equals(targetTag.Epc, StringComparison.OrdinalIgnoreCase))
                {
                    if (e.Transponder.HasErrorMessage())
                    {
                        errorMessage = e.Transponder.ErrorMessage();
                        // NB Cannot go on to lock this tag but can try
                        // other actions that don't require the current
                        // embedded password
                        if (e.Transponder.TransponderBackscatterErrorCode == TransponderBackscatterErrorCode.MemoryLocked)
                        {
                            isTargetTagLocked = true;
                        }
                    }
                    else
                    {
                        // If the tag reports fewer words than requested, the EPC may be half
                        // written. That is kept as an error and never counted as success.
                        if (e.Transponder.WordsWritten == writeCommand.Length)
                        {
                            targetTagWritten = true;
                        }
                        else
                        {
                            errorMessage = "Incomplete EPC Written: " + e.Transponder.TransponderBackscatterErrorCode.ToString();
                        }
                    }
                    // Tracks the most words any attempt reported, so a failed write can still be
                    // told apart from one that changed part of the tag.
                    if (mostWordsWritten < e.Transponder.WordsWritten)
                    {
                        mostWordsWritten = e.Transponder.WordsWritten.Value;
                    }
                }
            };
            // Fills in a message only when the tag gave none and no complete write was seen, so a
            // tag's own error text is not overwritten.
            writeCommand.Response.CommandComplete += (object sender, EventArgs e) =>
            {
                if (errorMessage == null)
                {
                    if (!targetTagWritten)
                    {
                        errorMessage = "No response when writing new EPC";
                    }
                }
            };
            // Reset before the attempts so a count from an earlier tag cannot mark this write as
            // partial.
            mostWordsWritten = 0;
            RobustCommandExecution(writeCommand, ref targetTagWritten);
            // Tries a second round with the access password only if a reply reported MemoryLocked
            // and a locking password was configured. The non-short-circuit & still evaluates every
            // operand.
            if (!targetTagWritten & isTargetTagLocked & password != null)
            {
                errorMessage = null;
                writeCommand.AccessPassword = password;
                RobustCommandExecution(writeCommand, ref targetTagWritten);
            }
            if (targetTagWritten)
            {
                // The revert command writes the original PC and EPC back at offset 1, so a changed
                // length or a changed PC bit is restored as well.
                var revertCommand = new WriteTransponderCommand();
                revertCommand.ResetParameters = true;
                revertCommand.UseAlert = TriState.NO;
                // Passing true makes the revert target the tag as it is after the write, since its
                // old EPC no longer matches.
                targetTag.MakeTargetOf(revertCommand, true);
                revertCommand.Data = targetTag.Pc.Value.ToString("X4") + targetTag.Epc;
                revertCommand.Offset = 1;           // Account for PC word when writing
                revertCommand.Bank = Databank.EPC;
                revertCommand.Length = revertCommand.Data.Length / 4;

                revertCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
                {
                    // The shared revertCommandSuccessful flag is set by whichever revert command
                    // is currently running. RevertTagAsync clears it before each one.
                    revertCommandSuccessful = e.Transponder.WordsWritten == revertCommand.Length;
                };

                revertEpcWriteCommand = revertCommand;
            }
            else
            {
                // Any word reported written means the tag may now hold a mix of old and new data,
                // so a stronger message replaces the error.
                if (mostWordsWritten > 0)
                {
                    errorMessage = "!!! Incomplete EPC Written !!!";
                }
                ResultMessage = errorMessage;
                WasLastOperationSuccessful = false;
            }
            return targetTagWritten;
        }

        /// <summary>
        /// Modifies a PC word to indicate the length in words
        /// </summary>
        /// <param name="pc">A PC word</param>
        /// <param name="length">The target length in words</param>
        /// <returns></returns>
        private static int ModifyPcWordLength(int pc, int length)
        {
            // Keeps the low 11 PC bits and puts the word count in the top five bits, so a length
            // over 31 words wraps. Example: pc 0x3000 (6 words) with length 8 gives 0x4000.
            return (pc & 0x07FF) | ((length & 0x1F) << 11);
        }


        /// <summary>
        /// Modifies a PC word to indicate the TID is to be written
        /// </summary>
        /// <param name="pc">A PC word</param>
        /// <param name="isISO">The target setting</param>
        /// <returns>The modified PC</returns>
        private static int ModifyPCWordToggleIndicator(int pc, bool isISO = false)
        {
            // The shown callers use only the default false, so bit 8 (mask 0xFEFF) is cleared.
            // Example: 0x3100 becomes 0x3000.
            if (isISO)
            {
                // 18k6C - PC bit 8 (MSB + 8) indicates use of a Transponder ID
                return pc | (1 << 8);
            }
            // FileD - PC bit 8 (MSB + 8) indicates use of a User Memory
            return pc & 0xFEFF;
        }

        /// <summary>
        /// Checks that the target tag is valid by reading its TID
        /// </summary>
        /// <returns>The target tag or null if it's not valid to be written to</returns>
        private TargetTransponder VerifyTargetTag()
        {
            var readCommand = new ReadTransponderCommand();
            readCommand.ResetParameters = true;
            readCommand.UseAlert = TriState.NO;
            readCommand.IncludePC = TriState.YES;
            readCommand.QuerySelect = QuerySelect.SL_ALL;
            readCommand.QuerySession = QuerySession.S0;
            readCommand.QueryTarget = QueryTarget.B;
            // The select inverts SL on tags whose EPC matches from bit 32 and clears it on the
            // rest. Combined with SL_ALL it shapes which tags reply to the TID read.
            readCommand.SelectAction = SelectAction.REVERSE_NOT_SL_IF_MATCH_DEASSERT_SL_IF_NOT;
            readCommand.SelectBank = Databank.EPC;
            readCommand.SelectTarget = SelectTarget.S0;
            if (Encoder.TargetTag != null)
            {
                readCommand.SelectData = Encoder.TargetTag.Epc;
                // Bit offset 32 skips the CRC and PC words, so the comparison starts at the first
                // EPC bit. SelectLength is in bits, at four per hex character.
                readCommand.SelectOffset = 32;
                readCommand.SelectLength = readCommand.SelectData.Length * 4;
            }
            readCommand.Bank = Databank.TID;
            readCommand.Offset = 0;
            readCommand.Length = Encoder.RequiredTidLength;
            readCommand.IncludeTransponderRssi = TriState.YES;
            // Power is scaled from ProximitySensitivity, so a lower setting picks up only tags
            // held close to the reader.
            readCommand.OutputPower = DetectionPower(readerInformation, Configuration.ProximitySensitivity);
            var oneOrMoreTranspondersSeen = false;
            readCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
                                       {
                                           if (e.Transponder.ReadData != null)
                                           {
                                               var lengthRead = e.Transponder.ReadData.Length;
                                               var requiredTidCharacters = readCommand.Length * 4;
                                               // A reply counts only if it holds the full requested
                                               // TID, at four hex characters per word. Shorter
                                               // reads cause another attempt.
                                               if (lengthRead == requiredTidCharacters)
                                               {
                                                   oneOrMoreTranspondersSeen = true;
                                               }
                                           }
                                       };

            RobustCommandExecution(readCommand, ref oneOrMoreTranspondersSeen);

            // Tags are chosen from every reply, not only those that set the flag, so a short TID
            // read can still yield a candidate.
            var targetTag = GetBestTargetTagCandidate(readCommand.Transponders);
            if (targetTag != null && !Encoder.IsTagValid(targetTag))
            {
                targetTag = null;
            }
            if (targetTag != null)
            {
                // Read the full TID for serialised Tags
                if (targetTag.IsSerialised)
                {
                    // Serialised tags need the whole TID. If the first read returned fewer
                    // characters, a second read aimed at this one tag fetches the full length.
                    if (targetTag.TransponderIdentifier.Length != targetTag.SupportedTagType.RequiredHexTidLength)
                    {
                        var tidReadCommand = new ReadTransponderCommand();
                        tidReadCommand.ResetParameters = true;
                        tidReadCommand.UseAlert = TriState.NO;
                        targetTag.MakeTargetOf(tidReadCommand, false);
                        var tidReceived = false;
                        tidReadCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
                        {
                            if (e.Transponder.ReadData != null)
                            {
                                // The data must have the full length and come from the same EPC,
                                // so a reply from a neighbouring tag is never stored as this tag's
                                // TID.
                                if (e.Transponder.ReadData.Length == targetTag.SupportedTagType.RequiredHexTidLength && e.Transponder.Epc.Equals(targetTag.Epc, StringComparison.OrdinalIgnoreCase))
                                {
                                    targetTag.TransponderIdentifier = e.Transponder.ReadData;
                                    tidReceived = true;
                                }
                            }
                        };
                        tidReadCommand.Bank = Databank.TID;
                        tidReadCommand.Offset = 0;
                        tidReadCommand.Length = targetTag.SupportedTagType.RequiredTidLength;
                        RobustCommandExecution(tidReadCommand, ref tidReceived);
                        if (targetTag.TransponderIdentifier.Length != targetTag.SupportedTagType.RequiredHexTidLength)
                        {
                            ResultMessage = "Unable to read tag TID";
                            targetTag = null;
                        }
                    }
                }
            }
            else
            {
                // Analyse number of tags read
                var transponders = new List<TransponderData>(readCommand.Transponders);
                // Counts raw replies, so one tag that was seen but rejected by the RSSI gap or
                // encoder rules gives "No usable tag found".
                switch (transponders.Count)
                {
                    case 0:
                        ResultMessage = "No tag found";
                        break;

                    case 1:
                        ResultMessage = "No usable tag found";
                        break;

                    default:
                        ResultMessage = "Too many tags near the reader";
                        break;
                }
            }
            return targetTag;
        }

        /// <summary>
        /// Considering a set of transponders, return the 'best' target or null if there is not a good candidate
        /// </summary>
        /// <param name="transponders">The set of transponders</param>
        /// <returns>A new <see cref="TargetTransponder"/> instance for the best candidate or null</returns>
        /// <remarks>
        /// Considerations are:
        /// - Same EPC
        /// - Strongest RSSI candidates
        /// </remarks>
        private TargetTransponder GetBestTargetTagCandidate(IEnumerable<TransponderData> transponders)
        {
            var iterator = transponders.GetEnumerator();
            if (!iterator.MoveNext())
            {
                return null;
            }
            
            TransponderData topRankedTransponder = iterator.Current;
            // With exactly one reply the RSSI must be at least -62. Example: -60 passes and -65
            // gives null.
            if (!iterator.MoveNext())
            {
                // Only one transponder
                if (topRankedTransponder.Rssi >= MinimumRSSIThreshold)
                {
                    return new TargetTransponder(topRankedTransponder);
                }
            }
            else
            {
                // Multiple transponders found.
                // Give up if the two strongest RSSIs are too close
                var listTransponders = new List<TransponderData>(transponders);
                var rssiComparer = Comparer<TransponderData>.Create((x, y) =>
                {
                    if (x.Rssi > y.Rssi)
                    {
                        return -1;
                    }
                    else if (x.Rssi < y.Rssi)
                    {
                        return 1;
                    }
                    return 0;
                });
                listTransponders.Sort(rssiComparer);

                TransponderData secondRankedTransponder = listTransponders[1];
                topRankedTransponder = listTransponders[0];

                // The strongest tag must beat the next one by at least 30. Example: -40 against
                // -75 gives 35 and is accepted, while -40 against -60 gives 20 and returns null.
                if ((topRankedTransponder.Rssi - secondRankedTransponder.Rssi) < MinimumTopRankedPairRSSIDifference)
                {
                    return null;
                }
                // Give up if multiple identical EPCs have been read
                if (!SupportedTag.HasSerialisedTidBank(topRankedTransponder))
                {
                    for (int index = 1; index < listTransponders.Count; ++index)
                    {
                        if (listTransponders[index].Epc == topRankedTransponder.Epc)
                        {
                            return null;
                        }
                    }
                }
                // Transponder qualifies as one that's close enough
                return new TargetTransponder(topRankedTransponder);
            }
            // Reached only by a single tag below the threshold. The multi-tag branch always
            // returns earlier.
            return null;
        }

        /// <summary>
        /// Undoes the last Transponder Write operation
        /// </summary>
        /// <remarks>The operations will be executed in the order of Lock, Password and EPC write as required</remarks>
        public void RevertTagAsync()
        {
            serialQueue.DispatchAsync(() =>
            {
                IsBusy = true;
                InstructionMessage = "";
                try
                {
                    // With no stored command there is nothing to undo, so the error alert sounds
                    // and no encoder value is rolled back.
                    if (this.revertLockCommand == null && this.revertPasswordWriteCommand == null && this.revertEpcWriteCommand == null)
                    {
                        WasLastOperationSuccessful = false;
                        ResultMessage = "!!! No data about last Tag !!!";
                    }
                    else
                    {
                        WasLastOperationSuccessful = true;
                        ResultMessage = "Reverting Target Tag...";

                        // Unlocking runs first because the password and EPC writes below need the
                        // tag to be writable again. A failed step stops the later ones.
                        if (WasLastOperationSuccessful && this.revertLockCommand != null)
                        {
                            this.revertCommandSuccessful = false;
                            this.commander.Execute(this.revertLockCommand);
                            WasLastOperationSuccessful = this.revertCommandSuccessful;
                            if (!WasLastOperationSuccessful)
                            {
                                ResultMessage = "!!! Failed to Unlock !!!";
                            }
                            else
                            {
                                // Commands that succeed are cleared, so a retry after a partial
                                // failure resumes at the step that failed.
                                this.revertLockCommand = null;
                            }
                        }

                        if (WasLastOperationSuccessful && this.revertPasswordWriteCommand != null)
                        {
                            this.revertCommandSuccessful = false;
                            this.commander.Execute(this.revertPasswordWriteCommand);
                            WasLastOperationSuccessful = this.revertCommandSuccessful;
                            if (!WasLastOperationSuccessful)
                            {
                                ResultMessage = "!!! Failed to clear Access Password !!!";
                            }
                            else
                            {
                                this.revertPasswordWriteCommand = null;
                            }
                        }

                        if (WasLastOperationSuccessful && this.revertEpcWriteCommand != null)
                        {
                            this.revertCommandSuccessful = false;
                            this.mostWordsWritten = 0;
                            var repeatCount = 3;
                            do
                            {
                                this.commander.Execute(this.revertEpcWriteCommand);
                                if (!this.revertCommandSuccessful)
                                {
                                    // When selection was by EPC there is no retry, and the EPC
                                    // revert is dropped because a failed attempt may have left the
                                    // tag's EPC unmatched. Otherwise it gets up to three attempts.
                                    if (this.revertEpcWriteCommand.SelectBank == Databank.EPC)
                                    {
                                        repeatCount = 0;
                                    }
                                    else
                                    {
                                        --repeatCount;
                                    }
                                }
                            }
                            while (!this.revertCommandSuccessful && repeatCount > 0);
                            WasLastOperationSuccessful = this.revertCommandSuccessful;
                            if (!WasLastOperationSuccessful)
                            {
                                if (this.revertEpcWriteCommand.SelectBank == Databank.EPC)
                                {
                                    ResultMessage = "!!! EPC cannot be reverted !!!";
                                    this.revertEpcWriteCommand = null;
                                    CanRevertLastOperation = false;
                                }
                                else
                                {
                                    ResultMessage = "!!! Failed to revert EPC !!!";
                                }
                            }
                            else
                            {
                                // Substring(4) drops the four hex PC characters at the front, so
                                // only the restored EPC is shown.
                                ResultMessage = "Reverted Tag: " + this.revertEpcWriteCommand.Data.Substring(4) + "\n ";
                                this.revertEpcWriteCommand = null;
                                CanRevertLastOperation = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WasLastOperationSuccessful = false;
                    ResultMessage = ex.Message;
                }

                // Signals
                if (WasLastOperationSuccessful)
                {
                    SuccessfulCompletionAlertAsync();
                    // The encoder value is stepped back only on success, matching the NextValue
                    // call made after a successful write.
                    Encoder.PreviousValue();
                }
                else
                {
                    BadTargetErrorAlertAsync();
                }

                // Restart the process
                ResetToStartState();
                IsBusy = false;
            });
        }

        /// <summary>
        /// Restores the Default Alert settings incorporting the PDA maintenance screen changes
        /// </summary>
        private void RestoreDefaultAlert()
        {
            var restoreDefaultAlert = new AlertCommand();
            restoreDefaultAlert.ResetParameters = true;
            restoreDefaultAlert.TakeNoAction = true;
            commander.Execute(restoreDefaultAlert);
        }

        /// <summary>
        /// Work out the suffix required to accommodate the different RFID modules
        /// </summary>
        /// <returns>The suffix to use</returns>
        private string soundSuffix()
        {
            // The serial number prefix selects the alternate sound set. readerInformation and
            // SerialNumber must not be null.
            if (readerInformation.SerialNumber.StartsWith("2128") || readerInformation.SerialNumber.StartsWith("IH21") || readerInformation.SerialNumber.StartsWith("2166"))
            {
                return "_2128.wav";
            }
            return ".wav";
        }

        /// <summary>
        /// Plays a different sound accordingly
        /// </summary>
        /// <remarks>To be executed on <see cref="serialQueue"/></remarks>
        private void BadSourceErrorAlertAsync()
        {
            serialQueue.DispatchAsync(() =>
            {
                // Short trill on new modules
                var buzz = new AlertCommand();
                buzz.ResetParameters = true;
                buzz.BuzzerTone = BuzzerTone.B_2093;
                buzz.AlertDuration = AlertDuration.TIMES_6_OF_10_MS;

                // Asynchronously play sound effect
                soundPlayer.PlayEmbeddedResource("QuabeVik.Core.Sounds.error" + soundSuffix());

                commander.Execute(buzz);
                RestoreDefaultAlert();
            });
        }

        /// <summary>
        /// Plays a different sound accordingly
        /// </summary>
        /// <remarks>To be executed on <see cref="serialQueue"/></remarks>
        private void BadTargetErrorAlertAsync()
        {
            BadSourceErrorAlertAsync();
        }

        /// <summary>
        /// Plays a different sound accordingly
        /// </summary>
        /// <remarks>To be executed on <see cref="serialQueue"/></remarks>
        private void ErrorAlertAsync()
        {
            BadSourceErrorAlertAsync();
        }

        /// <summary>
        /// Plays a different sound accordingly
        /// </summary>
        /// <remarks>To be executed on <see cref="serialQueue"/></remarks>
        private void SuccessfulCompletionAlertAsync()
        {
            serialQueue.DispatchAsync(() =>
            {
                // Longer rising trills
                var buzz = new AlertCommand();
                buzz.ResetParameters = true;
                buzz.VibrateEnabled = TriState.NO;

                // Asychronously play sound effect
                soundPlayer.PlayEmbeddedResource("QuabeVik.Core.Sounds.success" + soundSuffix());

                buzz.BuzzerTone = BuzzerTone.B_2093;
                buzz.AlertDuration = AlertDuration.TIMES_10_OF_10_MS;
                commander.Execute(buzz);
                buzz.BuzzerTone = BuzzerTone.B_2637;
                buzz.AlertDuration = AlertDuration.TIMES_10_OF_10_MS;
                commander.Execute(buzz);
                buzz.BuzzerTone = BuzzerTone.B_3136;
                buzz.AlertDuration = AlertDuration.TIMES_10_OF_10_MS;
                commander.Execute(buzz);
                RestoreDefaultAlert();
            });
        }

        /// <summary>
        /// Ensures that the Trigger is released
        /// </summary>
        /// <param name="maximumDuration">In milliseconds</param>
        private void EnsureTriggerReleased(double maximumDuration)
        {
            if (readerNotification.IsConnected ?? false)
            {
                // Wait till the trigger state cleared
                var switchStateCommand = new SwitchStateCommand();
                var switchPressed = true;
                var showMessage = true;
                var triggerTimeBaseline = new Stopwatch();
                triggerTimeBaseline.Start();
                do
                {
                    commander.Execute(switchStateCommand);
                    switchPressed = switchStateCommand.State == SwitchState.ShortPress || switchStateCommand.State == SwitchState.DoublePress;
                    if (switchPressed)
                    {
                        if (showMessage)
                        {
                            InstructionMessage = "Release the trigger";
                            showMessage = false;
                        }
                    }
                }
                while (switchPressed && (triggerTimeBaseline.ElapsedMilliseconds < maximumDuration));
            }
        }

        /// <summary>
        /// Will Lock the current Target tag with a supplied password
        /// </summary>
        /// <param name="password">The current access password</param>
        /// <param name="usePermalocking">Will the tag be locked permanently?</param>
        /// <param name="killPassword">An optional Kill Password or null if not using kill</param>
        /// <returns></returns>
        private bool LockTag(string password, bool usePermalocking, string killPassword)
        {
            var targetTag = Encoder.TargetTag;
            // Access and kill passwords must be 8 hex characters, which is two words each. Failing
            // either check stops the step before anything is sent.
            if (string.IsNullOrEmpty(password) || password.Length != 8 || !HexValidator.IsValid(password))
            {
                ResultMessage = "Invalid Tag Password";
                WasLastOperationSuccessful = false;
                return false;
            }
            if(killPassword != null)
            {
                if (killPassword.Length != 8 || !HexValidator.IsValid(killPassword))
                {
                    ResultMessage = "Invalid Kill Password";
                    WasLastOperationSuccessful = false;
                    return false;
                }
            }
            var writeCommand = new WriteTransponderCommand();
            writeCommand.ResetParameters = true;
            writeCommand.UseAlert = TriState.NO;
            targetTag.MakeTargetOf(writeCommand, true);
            writeCommand.Bank = Databank.RESERVED;
            if (killPassword == null)
            {
                writeCommand.Data = password;
                // Reserved bank layout: word 0 starts the kill password and word 2 starts the
                // access password. Writing from 0 with both values in one command fills words 0 to
                // 3.
                writeCommand.Offset = 2;
            }
            else
            {
                writeCommand.Data = killPassword + password;
                writeCommand.Offset = 0;
            }
            writeCommand.Length = writeCommand.Data.Length / 4;
            var targetTagWritten = false;
            var isTargetTagLocked = false;
            string errorMessage = null;
            writeCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
            {
                // After the EPC write, replies are matched on NewEpc because the tag now carries
                // the new EPC.
                if (e.Transponder.Epc.Equals(targetTag.NewEpc, StringComparison.OrdinalIgnoreCase))
                {
                    if (e.Transponder.WordsWritten == writeCommand.Length)
                    {
                        targetTagWritten = true;
                    }
                    else
                    {
                        errorMessage = "Unable to write Password: " + e.Transponder.TransponderBackscatterErrorCode.ToString();
                        // NB Cannot go on to lock this tag but can try
                        // other actions that don't require the current
                        // embedded password
                        if (e.Transponder.TransponderBackscatterErrorCode == TransponderBackscatterErrorCode.MemoryLocked)
                        {
                            isTargetTagLocked = true;
                        }
                    }
                }
            };
            commander.Execute(writeCommand);
            // Unlike the EPC write, the retry with the password is made only once here.
            if (!targetTagWritten & isTargetTagLocked)
            {
                errorMessage = null;
                writeCommand.AccessPassword = password;
                commander.Execute(writeCommand);
            }
            if (targetTagWritten)
            {
                var revertCommand = new WriteTransponderCommand();
                revertCommand.ResetParameters = true;
                revertCommand.UseAlert = TriState.NO;
                targetTag.MakeTargetOf(revertCommand, true);
                revertCommand.Bank = Databank.RESERVED;
                if (killPassword == null)
                {
                    // The revert writes zeros over the same words the password write changed,
                    // which takes 2 words, or 4 when a kill password was written.
                    revertCommand.Data = EpcGlobalValidator.ZeroPassword;
                    revertCommand.Offset = 2;
                }
                else
                {
                    revertCommand.Data = "0000000000000000";
                    revertCommand.Offset = 0;
                }
                revertCommand.Length = revertCommand.Data.Length / 4;
                revertCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
                                                      {
                                                          if (e.Transponder.WordsWritten == revertCommand.Length)
                                                          {
                                                              if (e.Transponder.Epc.Equals(targetTag.NewEpc, StringComparison.OrdinalIgnoreCase))
                                                              {
                                                                  this.revertCommandSuccessful = true;
                                                              }
                                                          }
                                                      };
                this.revertPasswordWriteCommand = revertCommand;

                // Lock the Tag
                var lockCommand = new LockTransponderCommand();
                lockCommand.ResetParameters = true;
                targetTag.MakeTargetOf(lockCommand, true);
                lockCommand.AccessPassword = password;
                
                var lockPayload = new LockPayload();
                // Permalocking sets a permanent EPC lock, and both password fields are locked as
                // well.
                lockPayload.EpcMemoryBankRestriction = usePermalocking ? MemoryBankRestriction.Permalock : MemoryBankRestriction.Lock;
                lockPayload.AccessPasswordRestriction = PasswordRestriction.Lock;
                lockPayload.KillPasswordRestriction = PasswordRestriction.Lock;
                lockCommand.LockPayload = lockPayload.Payload;
                
                var isTagLocked = false;
                lockCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
                {
                    if (e.Transponder.IsLockSuccess && e.Transponder.Epc.Equals(targetTag.NewEpc, StringComparison.OrdinalIgnoreCase))
                    {
                        isTagLocked = true;
                    }
                };

                commander.Execute(lockCommand);

                if (!isTagLocked)
                {
                    WasLastOperationSuccessful = false;
                    ResultMessage = "!!! Tag did not Lock !!!";
                }
                else
                {
                    // Prepare the command that unlocks the tag again
                    var revertLockCommand = new LockTransponderCommand();
                    revertLockCommand.ResetParameters = true;
                    targetTag.MakeTargetOf(revertLockCommand, true);
                    revertLockCommand.AccessPassword = password;
                    // The lockPayload object is reused and every restriction is overwritten to
                    // Unlock before Payload is read a second time.
                    lockPayload.EpcMemoryBankRestriction = MemoryBankRestriction.Unlock;
                    lockPayload.AccessPasswordRestriction = PasswordRestriction.Unlock;
                    lockPayload.KillPasswordRestriction = PasswordRestriction.Unlock;
                    revertLockCommand.LockPayload = lockPayload.Payload;

                    revertLockCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
                    {
                        if (e.Transponder.IsLockSuccess && e.Transponder.Epc.Equals(targetTag.NewEpc, StringComparison.OrdinalIgnoreCase))
                        {
                            this.revertCommandSuccessful = true;
                        }
                    };
                    this.revertLockCommand = revertLockCommand;
                }
            }
            else
            {
                ResultMessage = errorMessage;
                WasLastOperationSuccessful = false;
            }
            return targetTagWritten;
        }

        /// <summary>
        /// Resolves a detection power setting between minimum and maximum given sensitivity value between 0..100 inclusively representing minumum..maximum respectively
        /// </summary>
        /// <param name="information">The <see cref="ReaderInformation"/></param>
        /// <param name="sensitivity">The input sensitivity between 0..100</param>
        /// <returns>A power value related to the specific reader</returns>
        public static int DetectionPower(Common.Models.ReaderInformation information, int sensitivity)
        {
            // The range stays within min..max only while sensitivity is kept between 0 and 100. No
            // clamping is done here.
            if (information == null)
            {
                // -1 is returned when no reader information is available.
                return -1;
            }
            // Assume linear from [min..max] over sensitive values [0;100]
            var delta = (information.MaximumCarrierPower - information.MinimumCarrierPower) / 100.0;
            // Adding 0.5 before the cast rounds to the nearest step for non-negative values.
            // Example: min 10, max 30, sensitivity 50 gives delta 0.2, offset 10, power 20.
            var offset = (int)((sensitivity * delta) + 0.5);
            return information.MinimumCarrierPower + offset;
        }
    }
}
