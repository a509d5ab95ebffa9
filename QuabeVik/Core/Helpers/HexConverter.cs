/*
 * Works one hex digit at a time, so leading zeros are kept in both directions.
 */
using System;
using System.Text;

namespace QuabeVik.Core.Helpers
{
    /// <summary>
    /// Converts between hex digits and '0'/'1' strings, four bits a digit; hex comes out upper case.
    /// </summary>
    public class HexConverter
    {
        public static string ToBinaryString(string hex)
        {
            var binary = new StringBuilder(hex.Length * 4);
            foreach (var c in hex)
            {
                // Each digit is parsed in base 16 and written in base 2, padded to four bits. For
                // example, 'A' becomes 10, then "1010". A character that is not a hex digit makes
                // Convert.ToInt32 throw a FormatException.
                binary.Append(Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0'));
            }
            return binary.ToString();
        }

        public static string FromBinaryString(string binary)
        {
            var hex = new StringBuilder(binary.Length / 4);
            // Trailing bits that do not make a full group of four are dropped. For example,
            // "1010011" gives "A".
            for (var index = 0; index + 4 <= binary.Length; index += 4)
            {
                hex.Append(Convert.ToInt32(binary.Substring(index, 4), 2).ToString("X"));
            }
            return hex.ToString();
        }
    }
}
