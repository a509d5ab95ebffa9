/*
 * Keeps a fixed-width lower-case hexadecimal serial number for hex encoding and persists each new
 * value through Settings. The constructor loads the stored value or zeros and repairs it with
 * AutocorrectedValue. Increment and Decrement parse it as base 16, step it and re-pad it to the
 * width, reporting failures through ErrorMessage.
 */
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Helpers;
using System;

namespace QuabeVik.Core.Models
{
    public class HexSerialNumber : ISerialNumber
    {
        /// <summary>
        /// Sixteen hex digits is the most a ulong holds, which the stepping methods parse into;
        /// wider requests make the constructor throw.
        /// </summary>
        private const int maxSupportedDigits = 16;
        private int requiredDigits;
        private string zeroSerialNumber;
        private string serialNumber;
        private const string variablePaddingFormat = "x{0}";

        public HexSerialNumber(int requiredDigits = 8)
        {
            if (requiredDigits > HexSerialNumber.maxSupportedDigits)
            {
                throw new NotImplementedException(string.Format("Maximum Serial Number Length is {0}", maxSupportedDigits));
            }
            this.requiredDigits = requiredDigits;
            this.zeroSerialNumber = new string('0', requiredDigits);

            this.Value = Settings.GetNextSerialNumberOrDefault(this.Encoding, zeroSerialNumber);
            var correctedValue = this.AutocorrectedValue;
            if (correctedValue != null)
            {
                this.Value = correctedValue;
            }
        }

        public EncodingType Encoding
        {
            get { return EncodingType.Hex; }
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
                // Stored in lower case, matching the "x" format the stepping methods produce.
                serialNumber = value.ToLower();
                Settings.SetNextSerialNumber(Encoding, value);
            }
        }

        public string HexValue
        {
            // The value is already hex, so it is returned as is.
            get => this.Value;
        }

        public string BinaryValue
        {
            get => !this.IsValid ? null : HexConverter.ToBinaryString(HexValue);
        }

        public string AutocorrectedValue
        {
            get
            {
                string correctedValue = null;
                var value = this.Value;
                if (value.Length > this.requiredDigits)
                {
                    // Longer values keep their rightmost hex digits, e.g. "123456789" becomes
                    // "23456789" for eight digits; shorter ones are left padded, e.g. "ff" becomes
                    // "000000ff".
                    correctedValue = value = value.Substring(value.Length - this.requiredDigits);
                }
                else if (value.Length < this.requiredDigits)
                {
                    correctedValue = value = value.PadLeft(this.requiredDigits, '0');
                }

                // A result that is not valid hex resets to all zeros; null means no correction was
                // needed.
                if (!HexValidator.IsValid(value))
                {
                    correctedValue = this.zeroSerialNumber;
                }

                return correctedValue;
            }
        }

        public string Description
        {
            get => String.Format("Serial numbers must be {0} Hex digits", this.requiredDigits);
        }

        public bool IsValid
        {
            get => IsValidValue(Value);
        }

        public bool IsValidWhenPadded
        {
            // True when the value is empty or would become valid by left padding alone.
            get => (Value.Length == 0) || (Value.Length <= this.requiredDigits && HexValidator.IsValid(this.Value));
        }

        public bool IsValidValue(string value)
        {
            return value.Length == this.requiredDigits && HexValidator.IsValid(value);
        }

        public bool Increment()
        {
            ulong value = Convert.ToUInt64(this.Value, 16);
            // Only reachable at sixteen digits, where all f's cannot be incremented without
            // overflow.
            if (value == ulong.MaxValue)
            {
                this.ErrorMessage = "Value has reached absolute limit!";
                return false;
            }

            value++;
            // Lower-case hex with the width as the minimum digit count, e.g. "000000ff" + 1 gives
            // "00000100". "ffffffff" + 1 gives nine digits, so the step fails and the value is
            // kept.
            string newUnpaddedValue = value.ToString(String.Format(HexSerialNumber.variablePaddingFormat, this.requiredDigits));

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
            ulong value = Convert.ToUInt64(this.Value, 16);
            // Zero cannot go lower; otherwise the value drops by one and is re-padded to the
            // width.
            if (value == 0)
            {
                this.ErrorMessage = "Value is zero!";
                return false;
            }

            value--;
            Value = value.ToString(String.Format(HexSerialNumber.variablePaddingFormat, this.requiredDigits));
            return true;
        }
    }
}
