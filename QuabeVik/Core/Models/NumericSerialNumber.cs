/*
 * Base for decimal serial numbers limited by a bit width. Every change to the value is saved
 * through Settings under the subclass's Encoding. The constructor restores the saved value, with
 * "0" as the default, and resets it to "0" when it is out of range. Increment and Decrement then
 * move it one step at a time within 0 to 2^bitLength - 1.
 */
using System;
using System.Numerics;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Enumerations;

namespace QuabeVik.Core.Models
{
    public abstract class NumericSerialNumber : ISerialNumber
    {
        /// <summary>
        /// Capping the width at 62 keeps 1L &lt;&lt; bitLength a positive long; a shift of 63 would
        /// give a negative bound.
        /// </summary>
        const int maxSupportedBitLength = 62; // max 8 byte int

        int bitLength;

        private string zeroSerialNumber;
        private string serialNumber;
        private long rawValue;

        public abstract EncodingType Encoding { get;}

        public NumericSerialNumber(int bitLength = 38)
        {

            if (bitLength > maxSupportedBitLength)
                throw new NotImplementedException($"Maximum Serial Number Bit Length is {maxSupportedBitLength}");

            this.bitLength = bitLength;

            zeroSerialNumber = "0";
            // Encoding is an abstract property read here in the base constructor, so overrides
            // must not depend on fields the subclass sets.
            Value = Settings.GetNextSerialNumberOrDefault(Encoding, zeroSerialNumber);

            if (AutocorrectedValue != null)
                Value = AutocorrectedValue;
        }

        public string ErrorMessage { get; private set; }

        public string Value
        {
            get { return serialNumber; }
            set
            {
                serialNumber = value;
                Settings.SetNextSerialNumber(Encoding, value);

                // Text that cannot be parsed stores -1 as rawValue; IsValid rejects the same text,
                // so HexValue and BinaryValue return null.
                if (!Int64.TryParse(Value, out this.rawValue))
                    rawValue = -1;
            }
        }

        /// <summary>
        /// The hex form is lower case and unpadded, so 255 gives "ff"; BinaryValue pads to
        /// bitLength, so 5 at 38 bits gives 35 zeros followed by "101".
        /// </summary>
        public string HexValue => IsValid ? Convert.ToString(rawValue, 16) : null;
        public string BinaryValue => IsValid ? Convert.ToString(this.rawValue, 2).PadLeft(this.bitLength, '0') : null;

        public string AutocorrectedValue
        {
            get
            {
                string autocorrectedValue = null;

                if (!IsValidValue(Value))
                    autocorrectedValue = zeroSerialNumber;

                return autocorrectedValue;
            }
        }
        public string Description => $"Serial numbers must contain digits (0-9) and be less than 2^{this.bitLength}";
        public bool IsValid => IsValidValue(Value);
        public bool IsValidWhenPadded => IsValidValue(Value); // Ascii protocol handles Padding
        public bool IsValidValue(string value)
        {
            var isValid = Int64.TryParse(value, out var rawValue);
            // Bounds: with bitLength 38, values 0 to 274877906943 pass.
            if (isValid)
                isValid = rawValue >= 0 && rawValue < (1L << this.bitLength);

            return isValid;
        }

        public bool Increment()
        {
            var newValue = this.rawValue;
            newValue++;

            // The largest accepted value is 2^bitLength - 1; once there, the value stays as it is
            // and false is returned.
            if (newValue >= (1L << this.bitLength))
            {
                ErrorMessage = "Value has reached limit";
                return false;
            }

            Value = newValue.ToString();
            return true;
        }

        public bool Decrement()
        {
            var newValue = this.rawValue;
            if (newValue == 0)
            {
                ErrorMessage = "Value is zero!";
                return false;
            }

            newValue--;
            Value = newValue.ToString();
            return true;
        }
    }

}
