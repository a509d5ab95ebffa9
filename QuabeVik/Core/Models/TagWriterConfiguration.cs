/*
 * Snapshot of the tag-writing options: encoding, passwords, locking and kill flags, attribute and
 * filter values, padding, multi-input and proximity. The constructor sets neutral defaults.
 * CreateFromSettings copies each option from Settings, and because its object initializer runs
 * after the constructor, it replaces every one of those defaults. The core options can only be set
 * inside this class, while the padding, multi-input and proximity values stay writable afterwards.
 */
using TechnologySolutions.Rfid.AsciiProtocol;
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Helpers;

namespace QuabeVik.Core.Models
{
    public class TagWriterConfiguration : ITagWriterConfiguration
    {
        // These properties are using by TagWriter as params
        public bool AppendSerialNumber { get; private set; }
        public EncodingType Encoding { get; private set; }
        public string Password { get; private set; }
        public string KillPassword { get; private set; }
        public bool UseTemporaryEpcBarcode { get; private set; }
        public bool UseLocking { get; private set; }

        // Kill is included but not currently exposed in the UI
        public bool UseKill { get; private set; }
        public bool UsePermalocking { get; private set; }
        public int AttributeBitsValue { get; private set; }
        public int FilterValue { get; private set; } 

        public bool IsPaddingEnabled { get; set; }
        public bool IsLeftPadded { get; set; }
        public string PadCharacter { get; set; }

        public bool IsMultiInputEnabled { get; set; }
        public string InputSeparator { get; set; }

        public int ProximitySensitivity { get; set; }

        /// <summary>
        /// Defaults to hex encoding, null passwords and no locking, kill or padding; if padding is
        /// later enabled it goes on the left with "0". Sensitivity starts at 100.
        /// </summary>
        public TagWriterConfiguration()
        {
            Encoding = EncodingType.Hex;
            UseTemporaryEpcBarcode = false;
            AppendSerialNumber = false;
            UseLocking = false;
            Password = null;
            UseKill = false;
            KillPassword = null;
            UsePermalocking = false;
            AttributeBitsValue = 0;
            FilterValue = 0;
            IsPaddingEnabled = false;
            IsLeftPadded = true;
            PadCharacter = "0";
            IsMultiInputEnabled = false;
            InputSeparator = "";
            ProximitySensitivity = 100;
        }

        /// <summary>
        /// Reads each value once, when called, so later changes in Settings need a new instance.
        /// </summary>
        public static TagWriterConfiguration CreateFromSettings()
        {
            return new TagWriterConfiguration
            {
                Encoding = Settings.Encoding,
                UseTemporaryEpcBarcode = Settings.UseTemporaryEPCBarcode,
                AppendSerialNumber = Settings.AppendSerialNumber,
                UseLocking = Settings.UseLocking,
                Password = Settings.Password,
                UseKill = Settings.UseKill,
                KillPassword = Settings.KillPassword,
                UsePermalocking = Settings.UsePermalocking,
                AttributeBitsValue = Settings.AttributeBitsValue,
                FilterValue = Settings.FilterValue,
                IsPaddingEnabled = Settings.IsPaddingEnabled,
                IsLeftPadded = Settings.IsLeftPadded,
                PadCharacter = Settings.PadCharacter,
                IsMultiInputEnabled = Settings.IsMultiInputEnabled,
                InputSeparator = Settings.InputSeparator,
                ProximitySensitivity = Settings.ProximitySensitivity
            };
        }
    }
}
