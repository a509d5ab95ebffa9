using System.Linq;

namespace QuabeVik.Core.Helpers
{
    /// <summary>
    /// Checks hex digit strings of either case; word alignment needs a multiple of 4 digits, and empty input passes.
    /// </summary>
    public class HexValidator
    {
        public static bool IsValid(string value)
        {
            return value.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'));
        }

        public static bool IsValidAndWordAligned(string value)
        {
            return value.Length % 4 == 0 && IsValid(value);
        }
    }
}
