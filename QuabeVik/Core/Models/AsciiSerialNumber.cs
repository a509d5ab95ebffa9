/*
 * Keeps a fixed-width decimal serial number for ASCII encoding and persists every new value
 * through Settings so the counter carries over. The constructor loads the stored value or an
 * all-zero default and repairs it with AutocorrectedValue. Increment and Decrement then step it
 * while keeping the width fixed, reporting failures through ErrorMessage.
 */
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Helpers;
using System;

namespace QuabeVik.Core.Models
{
    public class AsciiSerialNumber : ISerialNumber
    {
        /// <summary>
        /// Eight digits keep every value within uint, which Increment and Decrement parse into;
        /// wider requests make the constructor throw.
        /// </summary>
        private const int maxSupportedDigits = 8;
        private int requiredDigits;
        private string zeroSerialNumber;
        private string serialNumber;
        private const string variablePaddingFormat = "D{0}";

        public AsciiSerialNumber(int requiredDigits = 6)
        {
            if (requiredDigits > AsciiSerialNumber.maxSupportedDigits)
            {
                throw new NotImplementedException(string.Format("Maximum Serial Number Length is {0}", maxSupportedDigits));
            }
            this.requiredDigits = requiredDigits;
            this.zeroSerialNumber = new string('0', requiredDigits);

            // Loads the persisted next value, falling back to zeros, then applies any correction;
            // each assignment also writes back to Settings.
            this.Value = Settings.GetNextSerialNumberOrDefault(this.Encoding, zeroSerialNumber);
            var correctedValue = this.AutocorrectedValue;
            if (correctedValue != null)
            {
                this.Value = correctedValue;
            }
        }

        public EncodingType Encoding
        {
            get { return EncodingType.Ascii; }
        }

        public string ErrorMessage
        {
            get; private set;
        }

        public string Value
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
                // Every assignment is persisted, including those made while stepping and
                // autocorrecting.
                Settings.SetNextSerialNumber(Encoding, value);
            }
        }

        public string HexValue
        {
            get => AsciiConverter.ToHex(this.Value, false);
        }

        public string BinaryValue
        {
            get => !this.IsValid ? null : HexConverter.ToBinaryString(AsciiConverter.ToHex(this.Value, false));
        }

        public string AutocorrectedValue
        {
            get
            {
                string correctedValue = null;
                var value = this.Value;
                if (value.Length > this.requiredDigits)
                {
                    // A value longer than the width keeps its rightmost digits, e.g. "1234567"
                    // becomes "234567" for six digits.
                    correctedValue = value = value.Substring(value.Length - this.requiredDigits);
                }
                else if (value.Length < this.requiredDigits)
                {
                    // A shorter value is left padded with zeros, e.g. "42" becomes "000042".
                    correctedValue = value = value.PadLeft(this.requiredDigits, '0');
                }

                // Anything still not a number of the exact width falls back to all zeros; null is
                // returned when no change is needed.
                if (!this.IsValidValue(value))
                {
                    correctedValue = this.zeroSerialNumber;
                }

                return correctedValue;
            }
        }

        public string Description
        {
            get => String.Format("Serial numbers must be {0} digits (0-9)", this.requiredDigits);
        }

        public bool IsValid
        {
            get => IsValidValue(Value);
        }

        public bool IsValidWhenPadded
        {
            // True when left padding alone would make the value valid, e.g. "42" for six digits,
            // or when it is empty.
            get => Value.Length == 0 || (Value.Length <= this.requiredDigits && uint.TryParse(this.Value, out _));
        }

        public bool IsValidValue(string value)
        {
            return value.Length == this.requiredDigits && uint.TryParse(value, out _);
        }

        public bool Increment()
        {
            uint value = Convert.ToUInt32(this.Value);
            if (value == uint.MaxValue)
            {
                this.ErrorMessage = "Value has reached absolute limit!";
                return false;
            }

            value++;
            // Formats with the width as the minimum digit count, so 41 + 1 gives "000042". A carry
            // past the width gives an extra digit, e.g. 999999 + 1 gives "1000000", so the step
            // fails and Value is left unchanged.
            string newUnpaddedValue = value.ToString(String.Format(AsciiSerialNumber.variablePaddingFormat, this.requiredDigits));

            if (newUnpaddedValue.Length == this.requiredDigits)
            {
                Value = newUnpaddedValue;
                return true;
            }

            this.ErrorMessage = "Value has reached limit";
            return false;
        }

        public bool Decrement()
        {
            uint value = Convert.ToUInt32(this.Value);
            // Zero cannot be decremented; any other value drops by one and is re-padded to the
            // width.
            if (value == 0)
            {
                this.ErrorMessage = "Value is zero!";
                return false;
            }

            value--;
            Value = value.ToString(String.Format(AsciiSerialNumber.variablePaddingFormat, this.requiredDigits));
            return true;
        }
    }
}
