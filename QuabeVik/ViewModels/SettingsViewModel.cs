/*
 * Presents the app's settings to bound views. Most properties read and write Settings directly,
 * skip unchanged values, and also notify any property that depends on them. The tag encoder for
 * the current EncodingType decides which optional groups apply. SetTagEncoder looks that encoder
 * up, checks which optional interfaces it implements, fills missing defaults and re-raises every
 * dependent property; it runs at construction, on each encoding change and from Shown. The
 * Validate commands show a dialog for bad input and then write a corrected value back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.Models;
using Common.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using QuabeVik.Core;
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Models;
using QuabeVik.Core.Services;

namespace QuabeVik.ViewModels
{
	public class SettingsViewModel : ViewModelBase, ILifeCycle
	{
		private INavigationService navigator;
		private ISerialNumber serialNumber;
		private ITagEncoder tagEncoder;
		/// <summary>
		/// These fields and the three below hold the current tagEncoder cast to an optional
		/// interface, or null when it lacks that interface. SetTagEncoder refreshes them together,
		/// and the Can/Is properties test them for null.
		/// </summary>
		private IUserSerialisedTagEncoder userSerialisedTagEPCEncoder;
		/// <summary>
		/// A shared empty list that TagFilters returns when the encoder has no filters, so bindings
		/// never receive null.
		/// </summary>
		private static List<EpcGlobalFilterDefinition> emptyFilterList = new List<EpcGlobalFilterDefinition>();
		private IEpcGlobalFiltered filteredEncoder;
		private IPaddedInput paddedInput;
		private IMultiInput multiInput;
		private IDialogService dialogService;
		/// <summary>
		/// Watched for IsConnected changes so that ProximityPower can be refreshed.
		/// </summary>
		private ReaderInformation readerInformation;

		public static string NavigationKey => "SettingsPage";

		public bool UseReaderExclusively
		{
			get => Settings.UseReaderExclusively;

			set
			{
				// All settings setters follow this pattern: an unchanged value returns early, so
				// no extra change notice is raised.
				if (Settings.UseReaderExclusively == value)
					return;
				Settings.UseReaderExclusively = value;
				RaisePropertyChanged(nameof(UseReaderExclusively));
			}
		}

		public bool KeepScreenOn
		{
			get => Settings.KeepScreenOn;

			set
			{
				if (Settings.KeepScreenOn == value)
					return;
				Settings.KeepScreenOn = value;
				RaisePropertyChanged(nameof(KeepScreenOn));
			}
		}

		public bool UseTemporaryEpcBarcode
		{
			get => Settings.UseTemporaryEPCBarcode;

			set
			{
				if (Settings.UseTemporaryEPCBarcode == value)
					return;
				Settings.UseTemporaryEPCBarcode = value;
				RaisePropertyChanged(nameof(UseTemporaryEpcBarcode));
			}
		}

		/// <summary>
		/// Shows "---" while the reader is disconnected or when TagWriter.DetectionPower returns a
		/// negative value; otherwise it shows the power as a number.
		/// </summary>
		public string ProximityPower
		{
			get
			{
				if (!readerInformation.IsConnected)
					return "---";
				var power = TagWriter.DetectionPower(readerInformation, Settings.ProximitySensitivity);
				if (power < 0)
					return "---";
				return power.ToString();
			}
		}

		public int ProximitySensitivity
		{
			get => Settings.ProximitySensitivity;

			set
			{
				if (Settings.ProximitySensitivity == value)
					return;
				Settings.ProximitySensitivity = value;
				RaisePropertyChanged(nameof(ProximitySensitivity));
				// ProximityPower is computed from the sensitivity, so its binding must be
				// refreshed as well.
				RaisePropertyChanged(nameof(ProximityPower));
			}
		}

		public EncodingType EncodingType
		{
			get => Settings.Encoding;

			set
			{
				if (Settings.Encoding == value)
					return;
				Settings.Encoding = value;
				RaisePropertyChanged(nameof(EncodingType));
				// A new encoding can change which optional features apply, so the encoder fields
				// and all dependent properties are rebuilt.
				SetTagEncoder();
			}
		}

		public string EncodingDescription => tagEncoder.Description;

		// Input Separator
		public bool CanBeMultiInput => multiInput != null;

		public bool IsMultiInputEnabled
		{
			get => Settings.IsMultiInputEnabled;

			set
			{
				if (Settings.IsMultiInputEnabled == value)
					return;
				Settings.IsMultiInputEnabled = value;
				RaisePropertyChanged(nameof(IsMultiInputEnabled));
			}
		}

		public string InputSeparator
		{
			// Reads as empty when the encoder takes no multiple inputs, and the setter ignores
			// writes in that case.
			get => CanBeMultiInput ? Settings.InputSeparator : "";

			set
			{
				if (!CanBeMultiInput)
					return;
				if (Settings.InputSeparator == value)
					return;
				Settings.InputSeparator = value;
				RaisePropertyChanged(nameof(InputSeparator));
				RaisePropertyChanged(nameof(IsInputSeparatorAcceptable));
			}
		}

		public string HelpMessageInputSeparator => CanBeMultiInput
			? "Enter the separator - this will be inserted between the input data values, it can be empty"
			: "";

		public bool IsInputSeparatorAcceptable => CanBeMultiInput && multiInput.IsInputSeparatorValid(InputSeparator);

		public ICommand ValidateInputSeparatorCommand { get; private set; }

		/// <summary>
		/// Declared async void so it can back a RelayCommand. When the separator is invalid, it
		/// waits for the dialog to close and then sets the encoder's default through the setter,
		/// which raises the usual notices.
		/// </summary>
		public async void ValidateInputSeparator()
		{
			if (CanBeMultiInput && !multiInput.IsInputSeparatorValid(InputSeparator))
			{
				var text = string.Format(
					"{0}\n\nThe separator will be auto-corrected to: \"{1}\"",
					multiInput.InputSeparatorDescription, multiInput.DefaultInputSeparator);

				await dialogService.ShowMessage(text, "Input Separator Invalid");
				InputSeparator = multiInput.DefaultInputSeparator;
			}
		}

		public ICommand ClearInputSeparatorCommand { get; private set; }

		public void ClearInputSeparator()
		{
			// Goes through the setter, so it does nothing when the encoder takes no multiple
			// inputs.
			InputSeparator = string.Empty;
		}

		// Pad Character
		public bool CanBeAutoPadded => paddedInput != null;

		public bool IsAutoPadEnabled
		{
			get => Settings.IsPaddingEnabled;

			set
			{
				if (Settings.IsPaddingEnabled == value)
					return;
				Settings.IsPaddingEnabled = value;
				RaisePropertyChanged(nameof(IsAutoPadEnabled));
			}
		}

		public PadLocation PadLocation
		{
			// Computed from IsLeftPadded rather than stored. When padding is not possible,
			// IsLeftPadded returns true, so this reads Left.
			get => IsLeftPadded ? PadLocation.Left : PadLocation.Right;

			set
			{
				if (IsLeftPadded && value == PadLocation.Left
				    || !IsLeftPadded && value == PadLocation.Right)
					return;
				// The write goes through IsLeftPadded, which ignores it when the encoder cannot
				// pad; PadLocation's notice is raised anyway.
				IsLeftPadded = value == PadLocation.Left;
				RaisePropertyChanged(nameof(PadLocation));
			}
		}

		public bool IsLeftPadded
		{
			// Returns true whenever padding is not possible, whatever Settings holds.
			get => !CanBeAutoPadded || Settings.IsLeftPadded;

			set
			{
				if (!CanBeAutoPadded)
					return;
				if (Settings.IsLeftPadded == value)
					return;
				Settings.IsLeftPadded = value;
				RaisePropertyChanged(nameof(IsLeftPadded));
			}
		}

		/// <summary>
		/// The hex code is added only for ASCII encoding with a one-character pad; for example, a
		/// space gives "Pad character (0x20)".
		/// </summary>
		public string PadCharacterLabel =>
			EncodingType == EncodingType.Ascii && PadCharacter.Length == 1
				? $"Pad character (0x{(int) PadCharacter[0]:X2})"
				: $"Pad character";

		public string PadCharacter
		{
			get => CanBeAutoPadded ? Settings.PadCharacter : "";

			set
			{
				if (!CanBeAutoPadded)
					return;
				if (Settings.PadCharacter == value)
					return;
				Settings.PadCharacter = value;
				RaisePropertyChanged(nameof(PadCharacter));
				// The label and the acceptability flag both depend on the pad character, so they
				// are refreshed too.
				RaisePropertyChanged(nameof(PadCharacterLabel));
				RaisePropertyChanged(nameof(IsPadCharacterAcceptable));
			}
		}

		public string HelpMessagePadCharacter => CanBeAutoPadded
			? "Enter a single character - this character will be added to the input data to ensure a valid length, if needed"
			: "";

		public bool IsPadCharacterAcceptable => CanBeAutoPadded && paddedInput.IsPadCharacterValid(PadCharacter);

		public ICommand ValidatePadCharacterCommand { get; private set; }

		/// <summary>
		/// The message prints the default's first character as two hex digits, so it needs
		/// DefaultPadCharacter to be non-empty. The corrected value goes through the PadCharacter
		/// setter.
		/// </summary>
		public async void ValidatePadCharacter()
		{
			if (CanBeAutoPadded && !paddedInput.IsPadCharacterValid(PadCharacter))
			{
				var text = string.Format(
					"{0}\n\nThe character will be auto-corrected to: \"{1}\" (0x{2:X2})",
					paddedInput.PadCharacterDescription,
					paddedInput.DefaultPadCharacter, (int) paddedInput.DefaultPadCharacter[0]);

				await dialogService.ShowMessage(text, "Pad Character Invalid");
				PadCharacter = paddedInput.DefaultPadCharacter;
			}
		}

		public ICommand ClearPadCharacterCommand { get; private set; }

		public void ClearPadCharacter()
		{
			PadCharacter = string.Empty;
		}

		// Tag Filter for EPC Global Encoding
		public bool IsTagFilterRequired => filteredEncoder != null;

		public EpcGlobalFilterDefinition TagFilterValue
		{
			// Finds the filter definition whose Value matches the stored FilterValue.
			// SingleOrDefault returns null when none matches and throws when several do. Without a
			// filtered encoder, a default definition is returned.
			get => IsTagFilterRequired
				? TagFilters.Where(x => x.Value == Settings.FilterValue).SingleOrDefault()
				: EpcGlobalFilterDefinition.Default();

			set
			{
				// Null is ignored, so the stored filter value stays the same.
				if (value == null)
					return;
				if (Settings.FilterValue != value.Value)
				{
					Settings.FilterValue = value.Value;
					RaisePropertyChanged(nameof(TagFilterValue));
				}
			}
		}

		public List<EpcGlobalFilterDefinition> TagFilters => IsTagFilterRequired ? filteredEncoder.TagFilters : emptyFilterList;

		// Serial Number
		public bool CanBeUserSerialised => userSerialisedTagEPCEncoder != null;

		/// <summary>
		/// True only when the encoder supports user serial numbers and does not require them.
		/// </summary>
		public bool IsUserSerialisationOptional => userSerialisedTagEPCEncoder != null
			&& !userSerialisedTagEPCEncoder.IsSerialisationRequired;

		public bool AppendSerialNumber
		{
			// Reads as true whenever serialisation is not optional, whether because it is required
			// or unsupported, and the setter ignores writes then.
			get => IsUserSerialisationOptional ? Settings.AppendSerialNumber : true;

			set
			{
				if (!IsUserSerialisationOptional)
					return;
				if (Settings.AppendSerialNumber == value)
					return;
				Settings.AppendSerialNumber = value;
				RaisePropertyChanged(nameof(AppendSerialNumber));
			}
		}

		public string NextSerialNumber
		{
			// Reads and writes the encoder's SerialNumber object, not Settings; it is empty when
			// the encoder has none.
			get => CanBeUserSerialised ? serialNumber.Value : string.Empty;

			set
			{
				if (!CanBeUserSerialised)
					return;
				if (serialNumber.Value == value)
					return;
				serialNumber.Value = value;
				RaisePropertyChanged(nameof(NextSerialNumber));
				// Acceptability is computed from the serial number, so its binding is refreshed
				// with it.
				RaisePropertyChanged(nameof(IsSerialNumberAcceptable));
			}
		}

		public string HelpMessageNextSerialNumber => CanBeUserSerialised
			? serialNumber.Description
			: string.Empty;

		/// <summary>
		/// Counts as acceptable when the encoder has no serial number, so the view shows no error
		/// in that case.
		/// </summary>
		public bool IsSerialNumberAcceptable => !CanBeUserSerialised || serialNumber.IsValidWhenPadded;

		public ICommand ValidateSerialNumberCommand { get; private set; }

		/// <summary>
		/// A null AutocorrectedValue means there is nothing to change. Otherwise the dialog appears
		/// only when the padded value is invalid, but the corrected form is written in both cases,
		/// silently when the value was valid.
		/// </summary>
		public async void ValidateSerialNumber()
		{
			if (CanBeUserSerialised)
			{
				var correctedValue = serialNumber.AutocorrectedValue;
				if (correctedValue != null)
				{
					if (!serialNumber.IsValidWhenPadded)
					{
						var text = string.Format(
							"{0}\n\nThe number will be auto-corrected to: {1}",
							serialNumber.Description, correctedValue);

						await dialogService.ShowMessage(text, "Serial Number Invalid");
					}

					NextSerialNumber = correctedValue;
				}
			}
		}


		// Locking
		public bool UseLocking
		{
			get => Settings.UseLocking;

			set
			{
				if (Settings.UseLocking == value)
					return;
				Settings.UseLocking = value;
				RaisePropertyChanged(nameof(UseLocking));
				RaisePropertyChanged(nameof(HelpMessageUseLocking));
			}
		}

		public string HelpMessageUseLocking => Settings.UseLocking
			? "Tag EPC will be locked using the password specified below"
			: "Turn on to lock the tag EPC after writing";

		// Set Kill
		public bool UseKill
		{
			get => Settings.UseKill;

			set
			{
				if (Settings.UseKill == value)
					return;
				Settings.UseKill = value;
				RaisePropertyChanged(nameof(UseKill));
				RaisePropertyChanged(nameof(HelpMessageUseKill));
			}
		}

		public string HelpMessageUseKill => Settings.UseKill
			? "The Kill password will be set to the value specified below"
			: "Turn on to set the Kill password";

		// Passwords
		public bool IsPasswordHidden => true;

		public string Password
		{
			get => Settings.Password;

			set
			{
				if (Settings.Password == value)
					return;
				// The value is stored lowercased. The equality check above compares the raw input,
				// so a value that differs only in case is still written and notified.
				Settings.Password = value.ToLower();
				RaisePropertyChanged(nameof(Password));
				RaisePropertyChanged(nameof(IsPasswordAcceptable));
			}
		}

		public string KillPassword
		{
			get => Settings.KillPassword;

			set
			{
				if (Settings.KillPassword == value)
					return;
				// Lowercased like Password, with the same case-sensitive comparison before it.
				Settings.KillPassword = value.ToLower();
				RaisePropertyChanged(nameof(KillPassword));
				RaisePropertyChanged(nameof(IsKillPasswordAcceptable));
			}
		}

		public string HelpMessagePassword => "Passwords must be 8 Hex digits - not all zero";

		public ICommand ValidatePasswordCommand { get; private set; }

		public ICommand ValidateKillPasswordCommand { get; private set; }

		/// <summary>
		/// ValidateNonZeroPassword receives the current password, correctedValue by ref and
		/// DefaultPassword. When it returns false, the dialog shows correctedValue as the call left
		/// it. correctedValue is written back in every case, and an unchanged value is skipped by
		/// the setter.
		/// </summary>
		public async void ValidatePassword()
		{
			var correctedValue = Password;
			if (!EpcGlobalValidator.ValidateNonZeroPassword(Password, ref correctedValue,
				EpcGlobalValidator.DefaultPassword))
			{
				var text = string.Format(
					"{0}\n\nThe number will be auto-corrected to: {1}",
					HelpMessagePassword, correctedValue);

				await dialogService.ShowMessage(text, "Password Invalid");
			}

			Password = correctedValue;
		}

		/// <summary>
		/// Follows the same flow as ValidatePassword but uses EpcGlobalValidator.ValidatePassword
		/// with the kill default and an extra true argument. Its help text does not rule out all
		/// zeros.
		/// </summary>
		public async void ValidateKillPassword()
		{
			var correctedValue = KillPassword;
			if (!EpcGlobalValidator.ValidatePassword(KillPassword, ref correctedValue,
				EpcGlobalValidator.DefaultKillPassword, true))
			{
				var text = string.Format(
					"{0}\n\nThe number will be auto-corrected to: {1}",
					HelpMessageKillPassword, correctedValue);

				await dialogService.ShowMessage(text, "Kill Password Invalid");
			}

			KillPassword = correctedValue;
		}

		public string HelpMessageKillPassword => "Passwords must be 8 Hex digits";

		/// <summary>
		/// Checks only for eight hex digits. The all-zero rule in the help text is left to
		/// ValidatePassword.
		/// </summary>
		public bool IsPasswordAcceptable => Password.Length == 8 && HexValidator.IsValid(Password);

		public bool IsKillPasswordAcceptable => KillPassword.Length == 8 && HexValidator.IsValid(KillPassword);

		// Permanent lock
		public bool UsePermalocking
		{
			get => Settings.UsePermalocking;

			set
			{
				if (Settings.UsePermalocking == value)
					return;
				Settings.UsePermalocking = value;
				RaisePropertyChanged(nameof(UsePermalocking));
				RaisePropertyChanged(nameof(HelpMessageUsePermalocking));
			}
		}

		public string HelpMessageUsePermalocking => Settings.UsePermalocking
			? "Tag EPC will be PERMANENTLY locked once new EPC is set!"
			: "Turn on to lock the tag EPC permanently!";

		public SettingsViewModel(
			INavigationService navigator, IDialogService dialogService, ReaderInformation information)
		{
			this.navigator = navigator;
			this.dialogService = dialogService;
			readerInformation = information;

			// Lets ProximityPower refresh when the reader's connection state changes.
			readerInformation.PropertyChanged += ReaderInformation_PropertyChanged;

			// Sets the encoder fields before any view reads properties that depend on them, such
			// as EncodingDescription or TagFilters.
			SetTagEncoder();

			// Validation Commands
			ValidateInputSeparatorCommand = new RelayCommand(ValidateInputSeparator);
			ClearInputSeparatorCommand = new RelayCommand(ClearInputSeparator);

			ValidatePadCharacterCommand = new RelayCommand(ValidatePadCharacter);
			ClearPadCharacterCommand = new RelayCommand(ClearPadCharacter);

			ValidateSerialNumberCommand = new RelayCommand(ValidateSerialNumber);

			ValidatePasswordCommand = new RelayCommand(ValidatePassword);
			ValidateKillPasswordCommand = new RelayCommand(ValidateKillPassword);
		}

		private void ReaderInformation_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only IsConnected is handled here, because ProximityPower is the one property that
			// depends on it.
			if (e.PropertyName.Equals(nameof(ReaderInformation.IsConnected)))
				RaisePropertyChanged(nameof(ProximityPower));
		}

		private void SetTagEncoder()
		{
			// The factory result is checked against each optional interface with as. Any field
			// whose interface is missing stays null, which turns off the matching group of
			// properties.
			tagEncoder = TagEncoderFactory.GetInstance(EncodingType);
			userSerialisedTagEPCEncoder = tagEncoder as IUserSerialisedTagEncoder;
			// serialNumber is cleared for encoders without user serial numbers, which is why
			// NextSerialNumber checks CanBeUserSerialised first.
			serialNumber = CanBeUserSerialised ? userSerialisedTagEPCEncoder.SerialNumber : null;
			filteredEncoder = tagEncoder as IEpcGlobalFiltered;
			paddedInput = tagEncoder as IPaddedInput;

			// Make sure defaults are set, if needed, otherwise views can bind to empty values
			if (paddedInput != null && Settings.PadCharacter.Length == 0)
				Settings.PadCharacter = paddedInput.DefaultPadCharacter;
			multiInput = tagEncoder as IMultiInput;
			// An empty pad character is replaced only when missing, but an existing separator is
			// replaced whenever the encoder reports it invalid.
			if (multiInput != null && !multiInput.IsInputSeparatorValid(Settings.InputSeparator))
				Settings.InputSeparator = multiInput.DefaultInputSeparator;

			// Properties that might change
			RaisePropertyChanged(nameof(EncodingDescription));
			RaisePropertyChanged(nameof(IsTagFilterRequired));
			RaisePropertyChanged(nameof(TagFilters));
			RaisePropertyChanged(nameof(TagFilterValue));
			RaisePropertyChanged(nameof(AppendSerialNumber));
			RaisePropertyChanged(nameof(CanBeUserSerialised));
			RaisePropertyChanged(nameof(IsUserSerialisationOptional));
			RaisePropertyChanged(nameof(NextSerialNumber));
			RaisePropertyChanged(nameof(HelpMessageNextSerialNumber));
			RaisePropertyChanged(nameof(CanBeAutoPadded));
			RaisePropertyChanged(nameof(IsAutoPadEnabled));
			RaisePropertyChanged(nameof(PadCharacter));
			RaisePropertyChanged(nameof(PadLocation));
			RaisePropertyChanged(nameof(PadCharacterLabel));
			RaisePropertyChanged(nameof(CanBeMultiInput));
			RaisePropertyChanged(nameof(InputSeparator));
			RaisePropertyChanged(nameof(IsMultiInputEnabled));
			RaisePropertyChanged(nameof(IsInputSeparatorAcceptable));
			RaisePropertyChanged(nameof(HelpMessageInputSeparator));
			RaisePropertyChanged(nameof(HelpMessagePadCharacter));
			RaisePropertyChanged(nameof(IsPadCharacterAcceptable));
			RaisePropertyChanged(nameof(IsSerialNumberAcceptable));
		}

		/// <summary>
		/// Refreshes the two plain toggles and rebuilds the encoder state, so the page shows the
		/// current Settings each time it appears.
		/// </summary>
		public void Shown()
		{
			RaisePropertyChanged(nameof(UseReaderExclusively));
			RaisePropertyChanged(nameof(KeepScreenOn));
			SetTagEncoder();
		}

		/// <summary>
		/// Nothing needs releasing when the page is hidden.
		/// </summary>
		public void Hidden()
		{
		}
	}
}
