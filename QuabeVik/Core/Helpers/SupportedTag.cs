/*
 * Matches a hex TID against a fixed table of designer and model bit patterns and derives a serial
 * number from some of them. The hex string is turned into a binary string, and bits 11 to 19 and
 * 20 to 31 are compared with each entry. Get and HasSerialisedTidBank do that lookup. An entry
 * returned by Get can then run ExtractBinaryMVCSSerialNumber, which picks a bit layout by model,
 * rearranges TID bit ranges into 48 bits, and returns the last 35 behind a "101" prefix.
 */
using System.Collections.Generic;
using System.Linq;
using TechnologySolutions.Rfid.AsciiProtocol;

namespace QuabeVik.Core.Helpers
{
    public class SupportedTag
    {
        /// <summary>
        /// Nine-character binary strings compared with bits 11 to 19 of the TID.
        /// </summary>
        private static string IMPINJ_ID = "000000001";
        private static string ALIEN_ID = "000000011";
        private static string NXP_ID = "000000110";
        private static string EM_ID = "000001011";

        /// <summary>
        /// Twelve-character binary strings compared with bits 20 to 31 of the TID;
        /// ExtractBinaryMVCSSerialNumber also groups them to choose a bit layout.
        /// </summary>
        private static string MONZA_X_2K_MODEL = "000101000000";
        private static string MONZA_X_8K_MODEL = "000101010000";
        private static string MONZA_R6_P_MODEL = "000101110000";
        private static string MONZA_S6_C_MODEL = "000101110001";
        private static string MONZA_R6_MODEL = "000101100000";
        private static string MONZA_5_MODEL = "000100110000";
        private static string MONZA_4D_MODEL = "000100000000";
        private static string MONZA_4E_MODEL = "000100001100";
        private static string MONZA_4QT_MODEL = "000100000101";
        private static string MONZA_4I_MODEL = "000100010100";
        private static string HIGGS_3_MODEL = "010000010010";
        private static string UCODE_7_MODEL = "100000010000";


        /// <summary>
        /// Every designer and model pair here is distinct, so a lookup finds zero or one entry; the
        /// third argument sets IsMVCS and the fourth sets RequiredTidLength.
        /// </summary>
        private static List<SupportedTag> supportedTags = new List<SupportedTag>
        {
            new SupportedTag(IMPINJ_ID, MONZA_X_2K_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_X_8K_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_4I_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_4QT_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_4E_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_4D_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_5_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_R6_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_S6_C_MODEL, true, 6),
            new SupportedTag(IMPINJ_ID, MONZA_R6_P_MODEL, true, 6),
            new SupportedTag(ALIEN_ID, HIGGS_3_MODEL, false, 4),
            new SupportedTag(NXP_ID, UCODE_7_MODEL, false, 6)
        };

        public string DesignerId { get; private set; }
        public string ModelId { get; private set; }
        public bool IsMVCS { get; private set; }
        public int RequiredTidLength { get; private set; }

        /// <summary>
        /// Minimum hex TID length for serial extraction: 24 for the entries built with 6, and 16
        /// for the one built with 4.
        /// </summary>
        public int RequiredHexTidLength
        {
            get
            {
                return 4 * RequiredTidLength;
            }
        }

        public SupportedTag(string designer, string model, bool isMVCS, int tidSize)
        {
            DesignerId = designer;
            ModelId = model;
            IsMVCS = isMVCS;
            RequiredTidLength = tidSize;
        }

        /// <summary>
        /// Uses tag.ReadData as the hex TID; returns true exactly when Get would return an entry
        /// for the same string.
        /// </summary>
        public static bool HasSerialisedTidBank(TransponderData tag)
        {
            ExtractBinaryDesignerAndModelMasks(tag.ReadData, out string designer, out string model);

            var supportedTagMatchingDesignerAndModels = supportedTags.Where(x => x.DesignerId == designer && x.ModelId == model).ToList();
            return supportedTagMatchingDesignerAndModels.Count == 1;
        }

        public static SupportedTag Get(string hexTid)
        {
            ExtractBinaryDesignerAndModelMasks(hexTid, out string designer, out string model);
            var supportedTagMatchingDesignerAndModels = supportedTags.Where(x => x.DesignerId == designer && x.ModelId == model).ToList();

            if (supportedTagMatchingDesignerAndModels.Count == 1)
                return supportedTagMatchingDesignerAndModels.First();
            else
                return null;
        }

        /// <summary>
        /// If the binary form is shorter than 32 characters, Substring throws
        /// ArgumentOutOfRangeException, so both lookups need at least that much of the TID.
        /// </summary>
        private static void ExtractBinaryDesignerAndModelMasks(string hexTid, out string designer, out string model)
        {
            string tidBinaryString = HexConverter.ToBinaryString(hexTid);

            designer = tidBinaryString.Substring(11, 9);
            model = tidBinaryString.Substring(20, 12);
        }

        /// <summary>
        /// Returns null for a TID shorter than RequiredHexTidLength, for any designer other than
        /// IMPINJ_ID, and for any model or tag class whose extractor gives no string. IsMVCS is not
        /// checked here.
        /// </summary>
        public string ExtractBinaryMVCSSerialNumber(string tid)
        {
            if (tid.Length >= RequiredHexTidLength)
            {
                string tidBinaryString = HexConverter.ToBinaryString(tid);

                string binarySerialNumber = null;

                if (DesignerId == IMPINJ_ID)
                {
                    // Monza 4 types
                    if (ModelId == MONZA_4QT_MODEL || ModelId == MONZA_4E_MODEL || ModelId == MONZA_4D_MODEL || ModelId == MONZA_4I_MODEL)
                    {
                        binarySerialNumber = ExtractMonza4SerialNumber(tidBinaryString);
                    }
                    // Monza 5
                    else if (ModelId == MONZA_5_MODEL)
                    {
                        binarySerialNumber = ExtractMonza5SerialNumber(tidBinaryString);
                    }
                    // Monza R6-P
                    else if (ModelId == MONZA_R6_MODEL || ModelId == MONZA_S6_C_MODEL || ModelId == MONZA_R6_P_MODEL)
                    {
                        binarySerialNumber = ExtractMonza6SerialNumber(tidBinaryString);
                    }
                    // Monza X
                    else if (ModelId == MONZA_X_2K_MODEL || ModelId == MONZA_X_8K_MODEL)
                    {
                        binarySerialNumber = ExtractMonzaXSerialNumber(tidBinaryString);
                    }

                    // Each extractor returns exactly 48 characters or null. Dropping the first 13
                    // characters keeps 35, and with the "101" prefix the result is 38. For the
                    // cumulative layouts, the dropped part is five zeros, bits 83 to 84, three
                    // zeros and bits 85 to 87.
                    if (binarySerialNumber != null && binarySerialNumber.Length == 48)
                    {
                        return "101" + binarySerialNumber.Substring(13);
                    }
                }
            }

            return null;
        }

        private string ExtractMonza6SerialNumber(string tidBinaryString)     // https://support.impinj.com/hc/en-us/articles/202760258-M730-M750-User-Memory-Layout-with-64-byte-TID
        {
            // Unlike ExtractMonza5SerialNumber and ExtractMonza4SerialNumber, this has a single
            // layout with no branch on bits 83 to 84.
            string tagClass = tidBinaryString.Substring(83, 2);

            // Layout: 5 zeros, bits 83 to 84, 2 zeros, bit 52, then bits 85 to 95, 64 to 79 and 53
            // to 63, 48 characters in all.
            return string.Format("00000{0}00{1}{2}{3}{4}", tagClass, tidBinaryString.Substring(52, 1), tidBinaryString.Substring(85, 11), tidBinaryString.Substring(64, 16), tidBinaryString.Substring(53, 11));
        }

        private string ExtractMonza5SerialNumber(string tidBinaryString)     // https://support.impinj.com/hc/en-us/articles/202760278-M530-User-Memory-Layout-with-32-byte-TID
        {
            string binarySerialNumber = null;

            // Block Serial tags have a reduced Block Number
            if (tidBinaryString.Substring(83, 2) == "00")
            {
                // Block layout: 5 zeros, bits 83 to 84, 6 zeros, then bits 85 to 92, 65 to 79, 93
                // to 95, 64 and 56 to 63.
                binarySerialNumber = string.Format("00000{0}000000{1}{2}{3}{4}{5}", tidBinaryString.Substring(83, 2), tidBinaryString.Substring(85, 8), tidBinaryString.Substring(65, 15), tidBinaryString.Substring(93, 3), tidBinaryString.Substring(64, 1), tidBinaryString.Substring(56, 8));      // ExtractShortBlockSerialNumber
            }
            else
            {
                // Cumulative layout: 5 zeros, bits 83 to 84, 3 zeros, then bits 85 to 95, 64 to
                // 79, 52 to 53 and 55 to 63; bit 54 is left out.
                binarySerialNumber = string.Format("00000{0}000{1}{2}{3}{4}", tidBinaryString.Substring(83, 2), tidBinaryString.Substring(85, 11), tidBinaryString.Substring(64, 16), tidBinaryString.Substring(52, 2), tidBinaryString.Substring(55, 9));      // ExtractShortCumulativeSerialNumber
            }

            return binarySerialNumber;
        }

        private string ExtractMonza4SerialNumber(string tidBinaryString)    // https://support.impinj.com/hc/en-us/articles/202757568-M430-M439-M440-M447-User-Memory-Layout-with-32-byte-TID
        {
            string binarySerialNumber = null;
            
            // When bits 83 to 84 are 00, the block layout is used: 5 zeros, the two bits, 6 zeros,
            // then bits 85 to 92, 65 to 79, 93 to 95, 64, 54 to 57 and 60 to 63.
            if (tidBinaryString.Substring(83, 2) == "00")
            {
                // Block Serial tags have a reduced Block Number
                binarySerialNumber = string.Format("00000{0}000000{1}{2}{3}{4}{5}{6}", tidBinaryString.Substring(83, 2), tidBinaryString.Substring(85, 8), tidBinaryString.Substring(65, 15), tidBinaryString.Substring(93, 3), tidBinaryString.Substring(64, 1), tidBinaryString.Substring(54, 4), tidBinaryString.Substring(60, 4));      // ExtractShortBlockSerialNumber
            }
            else
            {
                // Cumulative layout: 5 zeros, bits 83 to 84, 3 zeros, then bits 85 to 95, 64 to 79
                // and 52 to 53, with bit 59 placed ahead of bits 54 to 57 and 60 to 63.
                binarySerialNumber = string.Format("00000{0}000{1}{2}{3}{4}{5}{6}", tidBinaryString.Substring(83, 2), tidBinaryString.Substring(85, 11), tidBinaryString.Substring(64, 16), tidBinaryString.Substring(52, 2), tidBinaryString.Substring(59, 1), tidBinaryString.Substring(54, 4), tidBinaryString.Substring(60, 4));      // ExtractShortCumulativeSerialNumber
            }
            
            return binarySerialNumber;
        }

        private string ExtractMonzaXSerialNumber(string tidBinaryString)     // https://support.impinj.com/hc/en-us/articles/202750708-Monza-X-Tag-Memory-Layout
        {
            string binarySerialNumber = null;

            // When bits 83 to 84 are 00, null is returned, and ExtractBinaryMVCSSerialNumber then
            // returns null as well; otherwise the layout equals the cumulative one in
            // ExtractMonza5SerialNumber.
            if (tidBinaryString.Substring(83, 2) != "00") // Block serial is not supported
            {
                binarySerialNumber = string.Format("00000{0}000{1}{2}{3}{4}", tidBinaryString.Substring(83, 2), tidBinaryString.Substring(85, 11), tidBinaryString.Substring(64, 16), tidBinaryString.Substring(52, 2), tidBinaryString.Substring(55, 9));      // ExtractShortCumulativeSerialNumber
            }

            return binarySerialNumber;
        }
    }
}
