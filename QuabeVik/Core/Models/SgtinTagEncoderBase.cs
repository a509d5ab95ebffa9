/*
 * Shared SGTIN-96 logic that validates a GS1 GTIN source, optionally with a serial number, and
 * builds the 96-bit EPC from it. SetSourceValidity splits the source into the indicator digit,
 * company prefix, item reference and serial, picking a partition row from the company prefix
 * length. It stores these parts in fields only when every check passes. EncodedEpc and
 * EncodedEpcHex read those fields, so they assume a valid source, and a serialNumberValue of -1
 * marks a source without a serial.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QuabeVik.Core.Helpers;
using Xamarin.Forms.Internals;
using QuabeVik.Core.Enumerations;

namespace QuabeVik.Core.Models
{
    public abstract class SgtinTagEncoderBase : EpcGlobalTagEncoderBase, IEpcGlobalFiltered
    {
        /// <summary>
        /// Filter values offered through TagFilters; each one fits in the 3-bit filter field that
        /// EncodedEpcHex writes.
        /// </summary>
        List<EpcGlobalFilterDefinition> tagFilters = new List<EpcGlobalFilterDefinition>() 
        {
            new EpcGlobalFilterDefinition("0. All Others"               , 0)
            , new EpcGlobalFilterDefinition("1. Point of Sale Trade Item" , 1)
            , new EpcGlobalFilterDefinition("2. Full Case for Transport"  , 2)
            , new EpcGlobalFilterDefinition("4. Inner Pack Trade Item ..." , 4)
            , new EpcGlobalFilterDefinition("6. Unit Load"                , 6)
            , new EpcGlobalFilterDefinition("7. Unit inside Trade Item ..." , 7)
        };

        /// <summary>
        /// Rows are read back through PartitionValue, GcpBits and OtherBits. EncodedEpcHex needs
        /// GcpBits plus OtherBits to equal 44, because the 8 header, 3 filter, 3 partition and 38
        /// serial bits leave 44 of the 96.
        /// </summary>
        static protected List<EpcGlobalPartitionTableRow> partitionTable = new List<EpcGlobalPartitionTableRow>()
        {
            new EpcGlobalPartitionTableRow(0, 40, 12,  4, 1)
            , new EpcGlobalPartitionTableRow(1, 37, 11, 7, 2)
            , new EpcGlobalPartitionTableRow(2, 34, 10, 10, 3)
            , new EpcGlobalPartitionTableRow(3, 30, 9,  14, 4)
            , new EpcGlobalPartitionTableRow(4, 27, 8,  17, 5)
            , new EpcGlobalPartitionTableRow(5, 24, 7,  20, 6)
            , new EpcGlobalPartitionTableRow(6, 20, 6,  24, 7)
        };

        protected string indicatorDigit;
        protected string itemRef;
        /// <summary>
        /// Holds -1 when the source has no serial; SgtinTagEncoder uses this to tell whether a
        /// serial came with the source.
        /// </summary>
        protected long serialNumberValue;

        public override string SourcePrompt => "UPC/GTIN";
        public override string SourceInstruction => "Scan a UPC/GTIN barcode";

        protected override void SetSourceValidity()
        {
            // Clears every parsed part first, so a failed validation cannot leave values from the
            // previous source for EncodedEpc to use.
            partition = null;  // reset if available from GCode (when building as BinaryParser)
            globalCompanyPrefix = null;
            indicatorDigit = null;
            itemRef = null;
            serialNumberValue = -1;

            base.SetSourceValidity();

            // fail here - no need to check further validity
            if (!NumericValidator.IsDigitsOnly(SourceData))
            {
                ErrorMessage = "Source data contains invalid digits - should be only digits 0-9 with no spaces";
                IsSourceDataValid = false;
            }

            if (IsSourceDataValid)
            {
                var upcToCheck = SourceData;
                string serialNumberData = null;

                // Longer input must be "01", then fourteen GTIN digits, then serial data; for
                // example "01" + 14 digits + "2112345" gives the serial data "2112345". Exactly 16
                // digits gives no serial. A length of 15, or more than 14 digits without a leading
                // "01", is rejected.
                if (upcToCheck.Length > 14) // might have back of back data
                {
                    if (upcToCheck.Length >= 16 && upcToCheck.StartsWith("01"))
                    {
                        serialNumberData = upcToCheck.Substring(16);
                        upcToCheck = upcToCheck.Substring(2, 14);
                    }
                    else
                    {
                        IsSourceDataValid = false;
                        ErrorMessage = "Unrecognised source data > 14 digits";
                        return;
                    }
                }

                if (upcToCheck.Length < 12)
                {
                    IsSourceDataValid = false;
                    ErrorMessage = "Source data less than 12 digits";
                    return;
                }

                // Twelve or thirteen digits gain leading zeros so that the check digit and the
                // indicator sit in fixed places; a 12-digit UPC becomes "00" followed by its
                // digits.
                upcToCheck = upcToCheck.PadLeft(14, '0');

                if (EpcGlobalValidator.IsCheckDigitCorrect(upcToCheck) == false)
                {
                    IsSourceDataValid = false;
                    ErrorMessage = "Invalid Check Digit";
                    return;
                }

                // we validated and padded including indicator digit so we can remove it it!
                upcToCheck = upcToCheck.Substring(0, upcToCheck.Length - 1);
                // After the check digit is dropped, 13 digits remain: the indicator first, then 12
                // digits holding the company prefix and the item reference.
                var indicator = upcToCheck.Substring(0, 1);
                var remaining = upcToCheck.Substring(1);

                var gcpLength = GlobalCompanyPrefixLength(remaining);
                // A length of 0 (excluded prefix) or -1 (not found) skips all checks below;
                // GlobalCompanyPrefixLength has already marked the source data invalid and set
                // the error message.
                if (gcpLength > 0) // if unknown prefix - could it be because adding zero turned a 2 digit UPC into a 3 digit GS1 where 3 is an identifier for a US code?
                {
                    // The prefix length splits the 12 digits, so a length of 7 leaves a 5-digit
                    // item reference; the same length also picks the partition row.
                    var proposedGcp = remaining.Substring(0, gcpLength);
                    var partitionTableRow = PartitionForGcpLength(partitionTable, gcpLength);

                    if (partitionTableRow == null)
                    {
                        IsSourceDataValid = false;
                        ErrorMessage = "Cannot find partition for: " + proposedGcp;
                        return;
                    }

                    // The item reference must fit the partition's OtherBits; a 20-bit field, for
                    // example, allows values up to 1048575.
                    var proposedItemRef = remaining.Substring(gcpLength);

                    // validate item against partition
                    if (!proposedItemRef.IsNumeric(out var itemRefNumeric))
                    {
                        IsSourceDataValid = false;
                        ErrorMessage = "GTIN Source data contains non-numeric ItemRef";
                    }
                    else if (remaining.Length > 12)
                    {
                        IsSourceDataValid = false;
                        ErrorMessage = "GTIN ItemRef contains too many digits";
                    }
                    else if (itemRefNumeric >= (1L << partitionTableRow.OtherBits))
                    {
                        IsSourceDataValid = false;
                        ErrorMessage = "GTIN ItemRef is too big";
                    }

                    // serial number if exists
                    long serialNumberNumeric = -1;

                    if (!string.IsNullOrEmpty(serialNumberData))
                    {
                        if (!serialNumberData.StartsWith("21"))
                        {
                            IsSourceDataValid = false;
                            ErrorMessage = "GTIN contains invalid or missing Serial Number";
                        }
                        else
                        {
                            // After the "21" marker is removed, the remaining digits must fit the
                            // 38-bit serial field, which means staying below 2^38 = 274877906944.
                            serialNumberData = serialNumberData.Substring(2);
                            if (!serialNumberData.IsNumeric(out serialNumberNumeric))
                            {
                                IsSourceDataValid = false;
                                ErrorMessage = "GTIN contains non-numeric serial number";
                            }
                            else if (serialNumberNumeric >= (1L << 38))
                            {
                                IsSourceDataValid = false;
                                ErrorMessage = "Serial number is too big";
                            }
                        }
                    }

                    // The checks above fall through instead of returning, so the message left is
                    // from the last check that failed; the fields are set only when every check
                    // passed.
                    if (IsSourceDataValid)
                    {
                        this.partition = partitionTableRow;
                        indicatorDigit = indicator;
                        globalCompanyPrefix = proposedGcp;
                        itemRef = proposedItemRef;
                        serialNumberValue = serialNumberNumeric;
                    }
                }
            }
        }

        public int TagFilterValue { get; set; }
        public List<EpcGlobalFilterDefinition> TagFilters => tagFilters;
        public override bool IsTagValid(TargetTransponder tag) => true; // Accepts any transponder as a possible target tag

        /// <summary>
        /// Builds the URI form; for example, filter 1, prefix "1234567", indicator "1", item
        /// "12345" and serial 6789 give urn:epc:tag:sgtin-96:1.1234567.112345.6789.
        /// </summary>
        public override string EncodedEpc => $"urn:epc:tag:sgtin-96:{TagFilterValue.ToString()}.{globalCompanyPrefix}.{indicatorDigit}{itemRef}.{serialNumberValue.ToString()}";

        public override string EncodedEpcHex
        {
            get
            {
                // header
                var bitString = "00110000" 
                                + Convert.ToString(TagFilterValue, 2).PadLeft(3, '0');

                // At this point the string holds 8 header bits and a 3-bit filter. PadLeft never
                // truncates, so a filter above 7 makes the string too long and the 96-bit check
                // below throws.
                if (partition == null)
                    throw new Exception("Cannot find partition for: " + globalCompanyPrefix);

                // partition
                bitString = bitString + Convert.ToString(partition.PartitionValue, 2).PadLeft(3, '0');

                // gcp
                bitString = bitString + Convert.ToString(long.Parse(globalCompanyPrefix), 2).PadLeft(partition.GcpBits, '0');

                // item ref
                var itemReference = indicatorDigit + itemRef;
                // The indicator and the item reference are encoded together as one number in
                // OtherBits, so "1" and "12345" become 112345.
                bitString = bitString + Convert.ToString(long.Parse(itemReference), 2).PadLeft(partition.OtherBits, '0');

                // serial number
                bitString = bitString + Convert.ToString(serialNumberValue, 2).PadLeft(38, '0');

                // verify correct length
                if (bitString.Length != 96)
                    throw new Exception("Derived EPC has wrong length");

                return HexConverter.FromBinaryString(bitString);
            }
        }
    }
}
