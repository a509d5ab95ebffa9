/*
 * Wraps long.TryParse, which sets parsedValue to 0 when parsing fails.
 */
namespace QuabeVik.Core.Helpers
{
    public static class StringExtensions
    {
        public static bool IsNumeric(this string value, out long parsedValue)
        {
            parsedValue = -1;
            return long.TryParse(value, out parsedValue);
        }
    }
}
