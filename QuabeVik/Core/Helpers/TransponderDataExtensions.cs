/*
 * Turns a transponder's error codes into a message, preferring the access error over the
 * backscatter error.
 */
using TechnologySolutions.Rfid.AsciiProtocol;

namespace QuabeVik.Core.Helpers
{
    public static class TransponderDataExtensions
    {
        public static string ErrorMessage(this TransponderData transponder)
        {
            // Stays null when neither error code has a value.
            string errorMessage = null;

            if (transponder.TransponderAccessErrorCode.HasValue)
            {
                errorMessage = transponder.TransponderAccessErrorCode.Description();
            }
            else if (transponder.TransponderBackscatterErrorCode.HasValue)
            {
                errorMessage = transponder.TransponderBackscatterErrorCode.Description();
            }

            return errorMessage;
        }

        public static bool HasErrorMessage(this TransponderData transponder)
        {
            // True exactly when ErrorMessage takes one of its two branches.
            return transponder.TransponderAccessErrorCode.HasValue || transponder.TransponderBackscatterErrorCode.HasValue;
        }
    }
}
