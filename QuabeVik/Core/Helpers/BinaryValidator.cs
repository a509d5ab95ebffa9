/*
 * Checks that a string holds only '0' and '1' characters, and can also require a whole number of
 * 16-bit words or 8-bit bytes; an empty string passes all three checks.
 */
namespace QuabeVik.Core.Helpers
{
    public class BinaryValidator
    {
        public static bool IsValidAndWordAligned(string binaryValue)
        {
            bool isValid = false;

            if (binaryValue.Length % 16 == 0)
                isValid = IsValid(binaryValue);

            return isValid;
        }

        public static bool IsValidAndByteAligned(string binaryValue)
        {
            bool isValid = false;

            if (binaryValue.Length % 8 == 0)
                isValid = IsValid(binaryValue);

            return isValid;
        }

        public static bool IsValid(string binaryValue)
        {
            var isValid = true;
            // Stops at the first character that is not a binary digit.
            foreach (var c in binaryValue)
                if (c != '0' && c != '1')
                {
                    isValid = false;
                    break;
                }

            return isValid;
        }
    }
}
