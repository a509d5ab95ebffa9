/*
 * Holds the GS1 and EPC helper checks that the tag encoders share: the company prefix length
 * lookup, the mod-10 check digit and the cleaning up of passwords. GcpLength builds its prefix
 * table on first use from an embedded XML resource and keeps it in a static dictionary guarded by
 * a SpinLock, so only one caller at a time can build or read it. The password methods report bad
 * input by returning false and give back a replacement through a ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms.Internals;
using QuabeVik.Core;

namespace QuabeVik.Core.Helpers
{
    public class EpcGlobalValidator
    {
        /// <summary>
        /// GcpLength returns 0 for these prefixes without using the table; matching uses
        /// StartsWith, so "2" covers any value that begins with 2.
        /// </summary>
        private static List<string> excludedPrefixes = new List<string>()
        {
            "02"
            , "04"
            , "05"
            , "2"
            , "951"
            , "96"
            , "977"
            , "978"
            , "979"
            , "98"
            , "99"
        };

        public static bool HasExcludedGs1Prefix(string value)
        {
            return excludedPrefixes.Where(x => value.StartsWith(x)).Count() != 0;
        }

        /// <summary>
        /// Returns 0 when an excluded prefix matches, -1 when no table entry matches, and otherwise
        /// the length stored with the longest matching table prefix; the value needs at least two
        /// characters because its first two pick the bucket.
        /// </summary>
        public static int GcpLength(string value)
        {
            if (HasExcludedGs1Prefix(value))
                return 0;

            var length = -1;
            var lockTaken = false;

            // The lockTaken flag lets the finally block release only a lock that was entered, and
            // the map is built and read while the lock is held.
            try
            {
                _spinlock.Enter(ref lockTaken);

                if (gcpPairMap == null)
                    CreateGcpPairMap();

                var firstTwo = value.Substring(0, 2);

                if (gcpPairMap.ContainsKey(firstTwo))
                {
                    // Among the bucket entries that the value starts with, the longest prefix
                    // wins; with entries "123" and "1234", the value "12345..." takes the length
                    // stored for "1234".
                    var matchesItem =
                        gcpPairMap[firstTwo].Where(x => value.StartsWith(x.Prefix)).OrderByDescending(y => y.Prefix.Length);

                    length = (matchesItem.Count() == 0) ? -1 : matchesItem.FirstOrDefault().Length;
                }
            }
            finally
            {
                if (lockTaken)
                    _spinlock.Exit(false);
            }

            return length;
        }

        /// <summary>
        /// Files each "entry" element's prefix and gcpLength under the first two characters of its
        /// prefix, which is the key GcpLength looks up. Shorter prefixes could never be found that
        /// way, so they are skipped. The map is published before it is filled, and any failure sets
        /// it back to null so that a later call rebuilds it.
        /// </summary>
        private static void CreateGcpPairMap()
        {
            var map = new Dictionary<string, List<GcpLengthItem>>();
            gcpPairMap = map;
            try
            {
                int total = 0;

                // we have embedded resource file Helpers/Helpers/GS1 Company Prefix Length Table.xml
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(ResourceLoader
                    .GetEmbeddedResourceStream("GS1 Company Prefix Length Table.xml")))
                {
                    reader.MoveToContent();

                    while (reader.Read())
                        if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "entry"))
                            if (System.Xml.Linq.XNode.ReadFrom(reader) is System.Xml.Linq.XElement el)
                            {
                                var prefix = el.Attribute("prefix").Value;
                                var length = int.Parse(el.Attribute("gcpLength").Value);

                                if (prefix.Length >= 2)
                                {
                                    var binKey = prefix.Substring(0, 2);
                                    if (!map.ContainsKey(binKey))
                                        map[binKey] = new List<GcpLengthItem>();
                                    map[binKey].Add(new GcpLengthItem(prefix, length));
                                    total++;
                                }
                            }
                }
            }

            // nah - just reset and exit for now
            catch (Exception ex)
            {
                gcpPairMap = null;
                throw new Exception("An unknown error occurred, if this error persists try reinstalling the App");
            }
        }

        static SpinLock _spinlock = new SpinLock();

        // Take a numeric string, removes the last digit and checks the checksum
        public static bool IsCheckDigitCorrect(string value)
        {
            // Works from right to left over the digits before the check digit. The rightmost digit
            // and every second one after it get weight 3, the others weight 1, and the check digit
            // tops the total up to a multiple of ten. For "0123": 2×3=6, plus 1 gives 7, so the
            // check is 3 and the value passes. A non-digit makes int.Parse throw, and the catch
            // turns that into false.
            if (string.IsNullOrEmpty(value) || value.Length == 1)
                return false;

            try
            {
                var cd = value.Substring(value.Length - 1);
                var val = value.Substring(0, value.Length - 1);
                var tc = 0;

                for (var i = val.Length - 1; i >= 0; i -= 2)
                    tc += int.Parse(val.Substring(i, 1));

                tc *= 3;

                for (var i = val.Length - 2; i >= 0; i -= 2)
                    tc += int.Parse(val.Substring(i, 1));

                var calculatedCheck = tc % 10;
                if (calculatedCheck != 0)
                    calculatedCheck = 10 - calculatedCheck;

                return calculatedCheck == int.Parse(cd);
            }
            catch (Exception ex)
            { }

            return false;
        }

        public static string DefaultPassword => "87654321";
        public static string DefaultKillPassword => EpcGlobalValidator.ZeroPassword;
        public static string ZeroPassword => "00000000";

        /// <summary>
        /// Works like ValidatePassword with zero passwords disallowed, so defaultValue must not be
        /// ZeroPassword.
        /// </summary>
        public static bool ValidateNonZeroPassword(
            string password,
            ref string correctedValue,
            string defaultValue)
        {
            return ValidatePassword(password, ref correctedValue, defaultValue, false);
        }

        /// <summary>
        /// Returns true only for exactly eight characters that pass the hex check; correctedValue
        /// is written only when it returns false. Longer input keeps its last eight characters, so
        /// "123456789A" gives "3456789A". Shorter input is left-padded with zeros, so "ABC" gives
        /// "00000ABC".
        /// </summary>
        public static bool ValidatePassword(
            string password, 
            ref string correctedValue, 
            string defaultValue, 
            bool allowZeroPassword = true)
        {
            // With this rule, correctedValue can never end up as ZeroPassword when zeros are
            // disallowed, because every path that would produce it uses defaultValue instead.
            if (allowZeroPassword == false && defaultValue == ZeroPassword)
                throw new ArgumentException("Parameter defaultValue cannot be ZeroPassword when allowZeroPassword is false");

            var isValid = true;

            if (string.IsNullOrEmpty(password))
            {
                correctedValue = defaultValue;
                isValid = false;
            }

            else if (!HexValidator.IsValid(password))
            {
                correctedValue = defaultValue;
                isValid = false;
            }

            else if (password.Length > 8)
            {
                var suggestedPassword = password.Substring(password.Length - 8, 8);
                if (allowZeroPassword == false && suggestedPassword == ZeroPassword)
                    correctedValue = defaultValue;
                else
                    correctedValue = suggestedPassword;
                isValid = false;
            }

            else if (password.Length < 8)
            {
                // A short input equal to the same-length start of ZeroPassword would pad out to
                // ZeroPassword itself, so it takes the default instead.
                if (allowZeroPassword == false && password == ZeroPassword.Substring(0, password.Length))
                    correctedValue = defaultValue;
                else
                    correctedValue = password.PadLeft(8, '0');
                isValid = false;
            }

            else if (allowZeroPassword == false && password == ZeroPassword)
            {
                correctedValue = defaultValue;
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Maps each two-character key to every table entry that starts with it; it is null until
        /// the first load and after a failed load.
        /// </summary>
        private static Dictionary<string, List<EpcGlobalValidator.GcpLengthItem>> gcpPairMap = null;
        public class GcpLengthItem
        {
            public string Prefix { get; }
            public int Length { get; }

            public GcpLengthItem(string prefix, int length)
            {
                Prefix = prefix;
                Length = length;
            }
        }
    }
}
