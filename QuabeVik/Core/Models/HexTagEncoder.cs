/*
 * Encoder that writes the scanned hex text itself as the tag EPC, with the hex form of a serial
 * number appended when serialisation is on. Setting SourceData runs SetSourceValidity, which
 * applies any padding first and then requires whole 4-digit words. NextValue and PreviousValue
 * step the serial only while serialisation is enabled, and EncodedEpc reads its current value.
 */
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Enumerations;

namespace QuabeVik.Core.Models
{
    public class HexTagEncoder : TagEncoderBase, IUserSerialisedTagEncoder, IPaddedInput
    {
        ISerialNumber serialNumber;

        public override EncodingType Encoding => EncodingType.Hex;

        public override string Description => "Encodes the tag EPC to the values, represented as Hex, in the source data.";
        public override string SourcePrompt => "Hex";
        public override string SourceInstruction => "Scan a Hex barcode";

        public bool IsPaddingEnabled { get; set; } = false;
        public bool IsLeftPadded { get; set; }
        public int MaximumPadCount { get; } = 3;
        public string DefaultPadCharacter { get; } = "0";
        public string PadCharacter { get; set; }
        public string PadCharacterDescription { get; } = "Pad character must be a Hex digit (0-9, A-F)";
        public bool IsPadCharacterValid(string value) => value.Length == 1 && HexValidator.IsValid(value);

        /// <summary>
        /// Adds PadCharacter on the chosen side until the length is a multiple of four, so "ABC"
        /// left-padded with "0" becomes "0ABC". An empty or already aligned value comes back
        /// unchanged, as does any value when padding is off or the pad character is invalid.
        /// </summary>
        public string PaddedValue(string value)
        {

            if (!IsPaddingEnabled || !IsPadCharacterValid(PadCharacter))
                return value;

            if (value.Length % 4 == 0)
                return value;

            var pad = value;
            do
            {
                if (IsLeftPadded)
                    pad = PadCharacter + pad;
                else
                    pad = pad + PadCharacter;
            } while (pad.Length % 4 != 0);

            return pad;
        }

        protected override void SetSourceValidity()
        {
            base.SetSourceValidity();

            // if successful, check that the hex data is word-sized (4 digits)
            if (IsSourceDataValid)
            {
                // Writes the backing field rather than the SourceData property, because the
                // property setter calls SetSourceValidity again and would recurse.
                sourceData = PaddedValue(SourceData);
                IsSourceDataValid = HexValidator.IsValidAndWordAligned(SourceData);
                if (!IsSourceDataValid)
                    ErrorMessage = "Source data is not word-aligned Hex";
            }
        }

        public override int RequiredTidLength { get; } = 2; // ignores mVCS filter

        public bool IsSerialisationRequired { get; } = false;
        public bool IsSerialisationEnabled { get; set; } = false;
        public ISerialNumber SerialNumber
        {
            get
            { 
                // Created on first access and reused afterwards, so stepping carries over between
                // reads of EncodedEpc.
                if (serialNumber == null)
                    serialNumber = new HexSerialNumber(8);
                return serialNumber;
            }
        }

        public override bool PreviousValue()
        {
            if (!IsSerialisationEnabled)
                return true;

            return SerialNumber.Decrement();
        }

        public override bool NextValue()
        {
            if (!IsSerialisationEnabled)
                return true;

            return SerialNumber.Increment();
        }

        public override bool IsTagValid(TargetTransponder tag) => true; // Accepts any transponder as a possible target tag

        public override string EncodedEpc 
        {
            get
            {
                var epc = SourceData;
                // With serialisation on, the serial's hex text goes after the source, so the EPC
                // grows by that many digits.
                if (IsSerialisationEnabled)
                    epc += SerialNumber.HexValue;
                return epc;
            }
        }

        public override string EncodedEpcHex => EncodedEpc; // for hex source data is in hex whatever
    }
}
