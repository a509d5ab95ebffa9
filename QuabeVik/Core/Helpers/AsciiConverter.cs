/*
 * Turns each character into two hex digits taken from its low byte, so "Az" becomes "417a", or
 * "417A" in upper case.
 */
using System.Text;

namespace QuabeVik.Core.Helpers
{
    public class AsciiConverter
    {
        public static string ToHex(string value, bool makeUpperCase = false)
        {
            var hex = new StringBuilder();

            foreach (char c in value)
            {
                var v = c & 0xff;
                hex.Append(v.ToString(makeUpperCase ? "X2" : "x2"));
            }

            return hex.ToString();
        }
    }
}
