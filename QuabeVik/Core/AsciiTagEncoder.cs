/*
 * Encodes a tag EPC directly from scanned ASCII text. The text can be padded to an even length,
 * joined from two inputs, and followed by a six-digit serial number. SetSourceValidity runs the
 * base checks, then pads the source and rejects any odd-length result. EncodedEpc and
 * EncodedEpcHex read SourceData and, when serialisation is on, append the serial number's current
 * value. The serial number is created lazily and stepped by NextValue and PreviousValue; because
 * both EPC properties read it live, each step changes the next value they return.
 */
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Models;
using System.Text;

namespace QuabeVik.Core
{
    public class AsciiTagEncoder : TagEncoderBase, IUserSerialisedTagEncoder, IPaddedInput, IMultiInput
    {
        private ISerialNumber serialNumber;

        public AsciiTagEncoder()
        {
        }

        public override EncodingType Encoding
        {
            get => EncodingType.Ascii;
        }

        public override string Description => "Encodes the tag EPC with the ASCII values in the source data. when used with ASCII-capable Apps, this provides user-friendly text EPC values ";

        public override string SourcePrompt => "ASCII";

        public override string SourceInstruction => "Scan an ASCII barcode";

        public bool IsPaddingEnabled { get; set; }

        public bool IsLeftPadded { get; set; }

        public int MaximumPadCount => 1;

        public string DefaultPadCharacter => " ";

        public string PadCharacter { get; set; }

        public string PadCharacterDescription => "Pad character must be an ASCII character";

        public bool IsPadCharacterValid(string value)
        {
            // Accepts exactly one character whose code is 0xFF or below; an empty or
            // multi-character string fails.
            return value.Length == 1 && value[0] <= 0xFF;
        }

        public string PaddedValue(string value)
        {
            // Returns the input unchanged when padding is off, the pad character is invalid, or
            // the length is already even. Otherwise one pad character turns an odd length even, so
            // the loop runs once: "ABC" with a space becomes " ABC" when left padded or "ABC "
            // when right padded.
            if (!this.IsPaddingEnabled || !this.IsPadCharacterValid(PadCharacter) || (value.Length % 2) == 0)
            {
                return value;
            }
            string result = value;
            do
            {
                if (this.IsLeftPadded)
                {
                    result = PadCharacter + result;
                }
                else
                {
                    result = result + PadCharacter;
                }
            } while ((result.Length % 2) != 0);

            return result;
        }

        public bool IsInputSeparatorValid(string value)
        {
            // Every character must be 0xFF or below; an empty separator passes, matching the
            // zero-or-more rule in InputSeparatorDescription.
            for (var index = 0; index < value.Length; index++)
            {
                if (value[index] > 0xFF)
                {
                    return false;
                }
            }
            return true;
        }

        public string Join(string first, string second)
        {
            // Concatenates the two inputs around InputSeparator; with an empty separator they are
            // simply run together.
            return first + this.InputSeparator + second;
        }

        public bool IsMultiInputEnabled { get; set; }

        public string InputSeparatorDescription => "Separator must be 0 or more ASCII characters";

        public string DefaultInputSeparator => "-";

        public string InputSeparator { get; set; }

        public int InputCount => 2;

        protected override void SetSourceValidity()
        {
            base.SetSourceValidity();
            if (this.IsSourceDataValid)
            {
                // Writes the padded value straight into the sourceData field, then rechecks the
                // length, because PaddedValue leaves the text as it is when padding is disabled or
                // the pad character is invalid.
                this.sourceData = this.PaddedValue(this.SourceData);
                this.IsSourceDataValid = (SourceData.Length % 2) == 0;
                if (!this.IsSourceDataValid)
                {
                    this.ErrorMessage = "Source data is not an even number of ASCII characters";
                }
            }
        }

        public override int RequiredTidLength => 2;

        public bool IsSerialisationRequired => false;

        public bool IsSerialisationEnabled { get; set; }

        public ISerialNumber SerialNumber
        {
            get
            {
                if (this.serialNumber == null)
                {
                    // Created on first access with six digits, which loads the persisted next
                    // value for ASCII serials.
                    this.serialNumber = new AsciiSerialNumber(6);
                }

                return this.serialNumber;
            }
        }

        public override bool PreviousValue()
        {
            if (!this.IsSerialisationEnabled)
            {
                // With serialisation off there is nothing to step, so the move counts as a
                // success.
                return true;
            }

            return this.SerialNumber.Decrement();
        }

        public override bool NextValue()
        {
            if (!this.IsSerialisationEnabled)
            {
                return true;
            }

            return this.SerialNumber.Increment();
        }

        public override bool IsTagValid(TargetTransponder tag)
        {
            return true;
        }

        public override string EncodedEpc
        {
            get
            {
                // Plain-text form is the source characters followed by the serial digits, e.g.
                // "AB" and "000042" give "AB000042".
                string epc = this.SourceData;

                if (this.IsSerialisationEnabled)
                {
                    epc = epc + this.SerialNumber.Value;
                }
                return epc;
            }
        }

        public override string EncodedEpcHex
        {
            get
            {
                // Hex form is built from the same parts in the same order, so it stays aligned
                // with EncodedEpc.
                string epc = AsciiConverter.ToHex(this.SourceData, false);

                if (this.IsSerialisationEnabled)
                {
                    epc = epc + this.SerialNumber.HexValue;
                }
                return epc;
            }
        }

    }
}
