/*
 * Validates a GS1 GIAI string and encodes it as a 96-bit GIAI EPC in URN and hex form.
 * SetSourceValidity strips the four-digit application identifier and measures the company prefix.
 * It then picks the partition row whose digit count matches and stores the prefix and asset
 * reference strings. EncodedEpc and EncodedEpcHex read only those stored parts plus
 * TagFilterValue, so validation must run before either is read; EncodedEpcHex throws if no
 * partition was stored.
 */
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Models;
using System;
using System.Collections.Generic;

namespace QuabeVik.Core
{
    public class GiaiTagEncoder : EpcGlobalTagEncoderBase, IEpcGlobalFiltered
    {
        protected string individualAssetReference;

        /// <summary>
        /// Each row splits 82 bits between company prefix and asset reference, e.g. row 5 gives a
        /// 7-digit prefix 24 bits and the reference 58. With the 8-bit header, 3-bit filter and
        /// 3-bit partition, every row totals 96.
        /// </summary>
        private static List<EpcGlobalPartitionTableRow> partitionTable = new List<EpcGlobalPartitionTableRow>() {
            new EpcGlobalPartitionTableRow(0,	40,	12,	42,	13),
            new EpcGlobalPartitionTableRow(1,	37,	11,	45,	14),
            new EpcGlobalPartitionTableRow(2,	34,	10,	48,	15),
            new EpcGlobalPartitionTableRow(3,	30,	9,	52, 16),
            new EpcGlobalPartitionTableRow(4,	27,	8,	55, 17),
            new EpcGlobalPartitionTableRow(5,	24,	7,	58, 18),
            new EpcGlobalPartitionTableRow(6,	20,	6,	62, 19)
        };

        /// <summary>
        /// Filter choices offered for GIAI tags; TagFilterValue is the number actually written into
        /// the EPC.
        /// </summary>
        private List<EpcGlobalFilterDefinition> tagFilters = new List<EpcGlobalFilterDefinition>()
        {
            new EpcGlobalFilterDefinition("0. All Others", 0),
            new EpcGlobalFilterDefinition("1. Rail Vehicle", 1)
        };

        public GiaiTagEncoder()
        {
        }

        public override EncodingType Encoding
        {
            get => EncodingType.Giai96;
        }

        public override string Description => "Encodes the tag with an EPCGlobal GIAI-96 EPC using the GS1 GIAI key in the source data.";

        public override string SourcePrompt => "GIAI";

        public override string SourceInstruction => "Scan a GS1 GIAI barcode";

        protected override void SetSourceValidity()
        {
            // Clears the results of any earlier run so a failed validation cannot leave old parts
            // for the EPC properties.
            this.partition = null;
            this.globalCompanyPrefix = null;
            this.individualAssetReference = null;

            base.SetSourceValidity();
            if (NumericValidator.IsDigitsOnly(this.SourceData) == false)
            {
                this.ErrorMessage = "Source data contains invalid digits - should be only digits 0-9 with no spaces";
                this.IsSourceDataValid = false;
            }
            if (this.IsSourceDataValid)
            {
                // The source must begin with one of the two four-digit identifiers named in the
                // error message; everything after them is treated as the GIAI itself.
                this.IsSourceDataValid = this.SourceData.StartsWith("8004") || this.SourceData.StartsWith("7023");
                if (!this.IsSourceDataValid)
                {
                    this.ErrorMessage = "Source data does not contain a valid GS1 AI (8004) or (7023)";
                    return;
                }
                else
                {
                    var giaiString = this.SourceData.Substring(4);

                    int gcpLength = EpcGlobalValidator.GcpLength(giaiString);
                    if (gcpLength < 0)
                    {
                        this.IsSourceDataValid = false;
                        this.ErrorMessage = "Source data does not contain a recognised GS1 Global Company Prefix";
                        return;
                    }
                    if (gcpLength == 0)
                    {
                        this.IsSourceDataValid = false;
                        this.ErrorMessage = "Source data contains an invalid GS1 Global Company Prefix";
                        return;
                    }

                    var gcpString = giaiString.Substring(0, gcpLength);
                    long gcp = -1;
                    if (!long.TryParse(gcpString, out gcp))
                    {
                        this.IsSourceDataValid = false;
                        this.ErrorMessage = "GS1 Global Company Prefix contains non-numeric characters";
                        return;
                    }

                    // A prefix length outside 6 to 12 finds no row and rejects the source.
                    var partition = this.PartitionForGcpLength(partitionTable, gcpLength);
                    if (partition == null)
                    {
                        this.IsSourceDataValid = false;
                        this.ErrorMessage = "Cannot find partition for: " + gcpString;
                        return;
                    }

                    // The asset reference is whatever follows the prefix; an empty remainder fails
                    // the parse below.
                    var giaiReferenceString = giaiString.Substring(gcpLength);
                    long giaiReference = -1;
                    if (!long.TryParse(giaiReferenceString, out giaiReference))
                    {
                        this.IsSourceDataValid = false;
                        this.ErrorMessage = "GIAI-96 Source data contains non-numeric Individual Asset Identifier";
                    } else
                    if (giaiString.Length > 25)
                    {
                        this.IsSourceDataValid = false;
                        this.ErrorMessage = "GIAI-96 Asset Identifier contains too many digits";
                    } else
                    if (giaiReference >= (1L << partition.OtherBits))
                    {
                        this.IsSourceDataValid = false;
                        this.ErrorMessage = "GIAI-96 Asset Identifier is too big";
                    }

                    this.partition = partition;
                    this.globalCompanyPrefix = gcpString;
                    this.individualAssetReference = giaiReferenceString;
                }
            }
        }

        public override int RequiredTidLength => 2;

        public int TagFilterValue { get; set; }

        public List<EpcGlobalFilterDefinition> TagFilters { get => this.tagFilters; }

        public override bool IsTagValid(TargetTransponder tag)
        {
            return true;
        }

        public override string EncodedEpc
        {
            get
            {
                // URN form joins filter, prefix and reference with dots, e.g. filter 0, prefix
                // 1234567 and reference 89 give urn:epc:tag:giai-96:0.1234567.89.
                return string.Format("urn:epc:tag:giai-96:{0}.{1}.{2}",
                    this.TagFilterValue.ToString(),
                    this.globalCompanyPrefix,
                    this.individualAssetReference);
            }
        }

        public override string EncodedEpcHex
        {
            get
            {
                // Eight fixed header bits followed by the filter padded to three bits; a filter
                // above 7 yields more bits and trips the length check below.
                string headerString = "00110100" + Convert.ToString(this.TagFilterValue, 2).PadLeft(3, '0');

                if (this.partition == null)
                {
                    throw new Exception("Cannot find partition for: " + this.globalCompanyPrefix);
                }
                // Appends the 3-bit partition value, the prefix padded to GcpBits and the
                // reference padded to OtherBits. A number wider than its field lengthens the
                // string instead of being cut.
                var remainingBinaryString = headerString + Convert.ToString(this.partition.PartitionValue, 2).PadLeft(3, '0')
                    + Convert.ToString(long.Parse(this.globalCompanyPrefix), 2).PadLeft(this.partition.GcpBits, '0')
                    + Convert.ToString(long.Parse(this.individualAssetReference), 2).PadLeft(this.partition.OtherBits, '0');
                // Any total other than 96 bits throws rather than producing a misaligned EPC.
                if (remainingBinaryString.Length != 96)
                {
                    throw new Exception("Derived EPC has wrong length");
                }
                return HexConverter.FromBinaryString(remainingBinaryString);
            }
        }
    }
}
