/*
 * Checks that a string holds only the ASCII digits 0 to 9; an empty string passes and a null
 * string throws when enumerated.
 */
using System.Linq;

namespace QuabeVik.Core.Helpers
{
    public class NumericValidator
    {
        private static char[] validCharacters = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        public static bool IsDigitsOnly(string value)
        {
            var result = true;
            foreach (var c in value)
            {
                if (validCharacters.Contains(c) == false)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
    }
}
