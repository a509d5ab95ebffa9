/*
 * Wraps the Plugin.Settings store in typed static properties that read with a default and write
 * with AddOrUpdateValue. Some settings sit under one fixed key. Others, such as multi-input,
 * separator, padding, serial number, filter and attribute bits, are kept per encoding: each access
 * builds the key from the current Encoding value. Changing Encoding therefore swaps the whole set
 * of per-encoding values those properties see, and values written earlier stay stored under the
 * old encoding's key. Nothing is cached, so every read goes to the store.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using QuabeVik.Core.Enumerations;

namespace QuabeVik.Core.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// Fixed keys, each paired with the default returned while nothing has been stored for it.
        /// </summary>
        private const string useReaderExclusivelyKey = "use_reader_exclusively_key";
        private static readonly bool useReaderExclusivelyDefault = true;
        private const string keepScreenOnKey = "keep_screen_on_key";
        private static readonly bool keepScreenOnDefault = true;
        private const string EncodingKey = "encoding_key";
        private static readonly int EncodingDefault = 0;
        private const string UseTemporaryEPCBarcodeKey = "use_temporary_epc_barcode_key";
        private static readonly bool UseTemporaryEPCBarcodeDefault = false;
        private const string proximitySensitivityKey = "proximity_sensitivity_key";
        private static int proximitySensitivityDefault = 70;
        /// <summary>
        /// Prefixes that settingNameSuffixFor completes into per-encoding keys; the defaults beside
        /// them apply to each encoding separately.
        /// </summary>
        private const string isMultiInputEnabledPrefix = "is_multi_input_enabled_";
        private static readonly bool isMultiInputEnabledDefault = false;
        private const string inputSeparatorPrefix = "input_separator_";
        private static readonly string inputSeparatorDefault = "-";
        private const string isPaddingEnabledPrefix = "is_padding_enabled_";
        private static readonly bool IsPaddingEnabledDefault = false;
        private const string padCharacterPrefix = "pad_character_";
        private static readonly string PadCharacterDefault = "";
        private const string isLeftPaddedPrefix = "is_left_padded_";
        private static readonly bool IsLeftPaddedDefault = true;
        private const string AppendSerialNumberKey = "append_serial_number_key";
        private static readonly bool AppendSerialNumberDefault = false;
        private const string appendSerialNumberPrefix = "append_serial_number_";
        private const string nextSerialNumberPrefix = "next_serial_number_";
        private static readonly string serialNumberDefault = "0";
        private const string settingNameSuffix = "_key";
        private const string filterSettingPrefix = "epc_filter_";
        private const string attributeBitsSettingPrefix = "attribute_bits_";
        private const string UseLockingKey = "use_locking_key";
        private static readonly bool UseLockingDefault = false;
        private const string PasswordKey = "password_key";
        private const string UseKillKey = "use_kill_key";
        private static readonly bool UseKillDefault = false;
        private const string KillPasswordKey = "kill_password_key";
        private const string UsePermalockingKey = "use_permalocking_key";
        private static readonly bool UsePermalockingDefault = false;
        private const string lastConnectedReaderKey = "last_connected_reader_key";
        private static readonly string lastConnectedReaderDefault = string.Empty;

        /// <summary>
        /// Resolved on every access rather than held in a field, so each property uses whatever
        /// CrossSettings.Current returns at that moment.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// Global flag under a fixed key shared by all encodings, true until written.
        /// </summary>
        public static bool UseReaderExclusively
        {
            get
            {
                return AppSettings.GetValueOrDefault(useReaderExclusivelyKey, useReaderExclusivelyDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(useReaderExclusivelyKey, value);
            }
        }

        public static bool KeepScreenOn
        {
            get
            {
                return AppSettings.GetValueOrDefault(keepScreenOnKey, keepScreenOnDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(keepScreenOnKey, value);
            }
        }

        /// <summary>
        /// Stored as the enum's int value. The default 0 maps to whichever EncodingType member has
        /// that value, and a stored int with no member comes back as an unnamed enum value.
        /// </summary>
        public static EncodingType Encoding
        {
            get
            {
                return (EncodingType)AppSettings.GetValueOrDefault(EncodingKey, EncodingDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(EncodingKey, (int)value);
            }
        }

        public static bool UseTemporaryEPCBarcode
        {
            get
            {
                return AppSettings.GetValueOrDefault(UseTemporaryEPCBarcodeKey, UseTemporaryEPCBarcodeDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(UseTemporaryEPCBarcodeKey, value);
            }
        }

        /// <summary>
        /// Integer under a fixed key, 70 until written; no range is enforced here.
        /// </summary>
        public static int ProximitySensitivity
        {
            get
            {
                return AppSettings.GetValueOrDefault(proximitySensitivityKey, proximitySensitivityDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(proximitySensitivityKey, value);
            }
        }

        /// <summary>
        /// Reads Encoding first, so with Encoding set to Hex the key is
        /// is_multi_input_enabled_hex_key; the same pattern holds for the other per-encoding
        /// properties below.
        /// </summary>
        public static bool IsMultiInputEnabled
        {
            get
            {
                return AppSettings.GetValueOrDefault(IsMultiInputEnabledSettingNameFor(Encoding), isMultiInputEnabledDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(IsMultiInputEnabledSettingNameFor(Encoding), value);
            }
        }

        /// <summary>
        /// Both accessors of IsMultiInputEnabled compose their key here, so reads and writes for
        /// one encoding always use the same key.
        /// </summary>
        private static string IsMultiInputEnabledSettingNameFor(EncodingType encoding)
        {
            return isMultiInputEnabledPrefix + settingNameSuffixFor(encoding);
        }

        /// <summary>
        /// Per-encoding separator, defaulting to a hyphen for every encoding that has none stored.
        /// </summary>
        public static string InputSeparator
        {
            get
            {
                return AppSettings.GetValueOrDefault(inputSeparatorNameFor(Encoding), inputSeparatorDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(inputSeparatorNameFor(Encoding), value);
            }
        }

        private static string inputSeparatorNameFor(EncodingType encoding)
        {
            return inputSeparatorPrefix + settingNameSuffixFor(encoding);
        }

        public static bool IsPaddingEnabled
        {
            get
            {
                return AppSettings.GetValueOrDefault(isPaddingEnabledSettingNameFor(Encoding), IsPaddingEnabledDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(isPaddingEnabledSettingNameFor(Encoding), value);
            }
        }

        private static string isPaddingEnabledSettingNameFor(EncodingType encoding)
        {
            return isPaddingEnabledPrefix + settingNameSuffixFor(encoding);
        }

        /// <summary>
        /// Per-encoding pad character, stored as a string.
        /// </summary>
        public static string PadCharacter
        {
            get
            {
                return AppSettings.GetValueOrDefault(padCharacterSettingNameFor(Encoding), PadCharacterDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(padCharacterSettingNameFor(Encoding), value);
            }
        }

        private static string padCharacterSettingNameFor(EncodingType encoding)
        {
            return padCharacterPrefix + settingNameSuffixFor(encoding);
        }

        /// <summary>
        /// Per-encoding flag, true until written.
        /// </summary>
        public static bool IsLeftPadded
        {
            get
            {
                return AppSettings.GetValueOrDefault(isLeftPaddedSettingNameFor(Encoding), IsLeftPaddedDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(isLeftPaddedSettingNameFor(Encoding), value);
            }
        }

        private static string isLeftPaddedSettingNameFor(EncodingType encoding)
        {
            return isLeftPaddedPrefix + settingNameSuffixFor(encoding);
        }

        /// <summary>
        /// Keyed by appendSerialNumberPrefix plus the encoding suffix, so each encoding keeps its
        /// own flag.
        /// </summary>
        public static bool AppendSerialNumber
        {
            get
            {
                return AppSettings.GetValueOrDefault(appendSerialNumberSettingNameFor(Encoding), AppendSerialNumberDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(appendSerialNumberSettingNameFor(Encoding), value);
            }
        }

        private static string appendSerialNumberSettingNameFor(EncodingType encoding)
        {
            return appendSerialNumberPrefix + settingNameSuffixFor(encoding);
        }

        /// <summary>
        /// Value for the current Encoding, kept as a string and defaulting to "0"; a write changes
        /// only that encoding's stored value.
        /// </summary>
        public static string NextSerialNumber
        {
            get
            {
                return AppSettings.GetValueOrDefault(serialNumberSettingNameFor(Encoding), serialNumberDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(serialNumberSettingNameFor(Encoding), value);
            }
        }

        /// <summary>
        /// Unlike NextSerialNumber, this takes the encoding and the fallback from the caller, so
        /// code can read another encoding's value without changing Encoding. The parameter hides
        /// the static serialNumberDefault inside this method.
        /// </summary>
        public static string GetNextSerialNumberOrDefault(EncodingType encoding, string serialNumberDefault)
        {
            return AppSettings.GetValueOrDefault(serialNumberSettingNameFor(encoding), serialNumberDefault);
        }

        /// <summary>
        /// Writes the same key that GetNextSerialNumberOrDefault and NextSerialNumber read for that
        /// encoding, and leaves the Encoding setting untouched.
        /// </summary>
        public static void SetNextSerialNumber(EncodingType encoding, string value)
        {
            AppSettings.AddOrUpdateValue(serialNumberSettingNameFor(encoding), value);
        }

        private static string serialNumberSettingNameFor(EncodingType encoding)
        {
            return nextSerialNumberPrefix + settingNameSuffixFor(encoding);
        }

        /// <summary>
        /// Builds the tail shared by every per-encoding key from the enum member name in lower case
        /// plus "_key", so Sgtin96 yields sgtin96_key. Renaming an enum member moves its settings
        /// to a new key, and the old values are no longer read.
        /// </summary>
        private static string settingNameSuffixFor(EncodingType encoding)
        {
            return encoding.ToString().ToLower() + settingNameSuffix;
        }

        private static string filterSettingNameFor(EncodingType encoding)
        {
            return filterSettingPrefix + settingNameSuffixFor(encoding);
        }

        /// <summary>
        /// Per-encoding integer stored under epc_filter_ plus the encoding suffix, 0 until written.
        /// </summary>
        public static int FilterValue
        {
            get
            {
                return AppSettings.GetValueOrDefault(filterSettingNameFor(Encoding), 0);
            }

            set
            {
                AppSettings.AddOrUpdateValue(filterSettingNameFor(Encoding), value);
            }
        }

        private static string attributeBitsSettingNameFor(EncodingType encoding)
        {
            return attributeBitsSettingPrefix + settingNameSuffixFor(encoding);
        }

        /// <summary>
        /// Per-encoding integer stored under attribute_bits_ plus the encoding suffix, 0 until
        /// written.
        /// </summary>
        public static int AttributeBitsValue
        {
            get
            {
                return AppSettings.GetValueOrDefault(attributeBitsSettingNameFor(Encoding), 0);
            }

            set
            {
                AppSettings.AddOrUpdateValue(attributeBitsSettingNameFor(Encoding), value);
            }
        }

        /// <summary>
        /// Shared across all encodings, like the other fixed-key flags.
        /// </summary>
        public static bool UseLocking
        {
            get
            {
                return AppSettings.GetValueOrDefault(UseLockingKey, UseLockingDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(UseLockingKey, value);
            }
        }

        /// <summary>
        /// Falls back to EpcGlobalValidator.DefaultPassword until a value has been written.
        /// </summary>
        public static string Password
        {
            get
            {
                return AppSettings.GetValueOrDefault(PasswordKey, EpcGlobalValidator.DefaultPassword);
            }

            set
            {
                AppSettings.AddOrUpdateValue(PasswordKey, value);
            }
        }

        public static bool UseKill
        {
            get
            {
                return AppSettings.GetValueOrDefault(UseKillKey, UseKillDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(UseKillKey, value);
            }
        }

        /// <summary>
        /// Same fallback pattern as Password, using EpcGlobalValidator.DefaultKillPassword.
        /// </summary>
        public static string KillPassword
        {
            get
            {
                return AppSettings.GetValueOrDefault(KillPasswordKey, EpcGlobalValidator.DefaultKillPassword);
            }

            set
            {
                AppSettings.AddOrUpdateValue(KillPasswordKey, value);
            }
        }

        public static bool UsePermalocking
        {
            get
            {
                return AppSettings.GetValueOrDefault(UsePermalockingKey, UsePermalockingDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(UsePermalockingKey, value);
            }
        }

        /// <summary>
        /// Defaults to string.Empty, so a read before any write returns an empty name rather than
        /// null.
        /// </summary>
        public static string LastConnectedReaderName
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastConnectedReaderKey, lastConnectedReaderDefault);
            }

            set
            {
                AppSettings.AddOrUpdateValue(lastConnectedReaderKey, value);
            }
        }
    }

}
