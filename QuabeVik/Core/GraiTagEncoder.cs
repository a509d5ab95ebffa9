/*
 * Validates a GS1 GRAI string and encodes it as a 96-bit GRAI EPC in URN and hex form. The serial
 * number comes either from the scanned data or from a user serial counter. SetSourceValidity
 * checks the four-digit identifier and check digit, splits the 12 key digits into company prefix
 * and asset type, chooses the partition row, and resolves the serial. It stores these parts only
 * when every check passes. EncodedEpc and EncodedEpcHex read only the stored parts, so the serial
 * they show is the one captured at the last validation.
 */
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Models;
using System;
using System.Collections.Generic;

namespace QuabeVik.Core
{
    public class GraiTagEncoder : EpcGlobalTagEncoderBase, IEpcGlobalFiltered, IUserSerialisedTagEncoder
    {
        protected string assetType;
        protected long serialNumberValue;

        private ISerialNumber serialNumber;

        /// <summary>
        /// Each row splits 44 bits between prefix and asset type, e.g. 24 and 20 bits for a 7-digit
        /// prefix. With 14 header, filter and partition bits and a 38-bit serial, every row totals
        /// 96.
        /// </summary>
        private static List<EpcGlobalPartitionTableRow> partitionTable = new List<EpcGlobalPartitionTableRow>() {
            new EpcGlobalPartitionTableRow(0,	40,	12,	4,	0),
            new EpcGlobalPartitionTableRow(1,	37,	11,	7,	1),
            new EpcGlobalPartitionTableRow(2,	34,	10,	10,	2),
            new EpcGlobalPartitionTableRow(3,	30,	9,	14,	3),
            new EpcGlobalPartitionTableRow(4,	27,	8,	17,	4),
            new EpcGlobalPartitionTableRow(5,	24,	7,	20,	5),
            new EpcGlobalPartitionTableRow(6,	20,	6,	24,	6)
        };

        public override EncodingType Encoding
        {
            get => EncodingType.Grai96;
        }

        public override string Description => "Encodes the tag with an EPCGlobal GRAI-96 EPC using the GS1 GRAI key in the source data.";

        public override string SourcePrompt => "GRAI";

        public override string SourceInstruction => "Scan a GS1 GRAI barcode";

        protected override void SetSourceValidity()
        {
            // Resets the stored prefix, asset type and partition so a failed run cannot reuse them
            // from an earlier success.
            this.partition = null;
            this.globalCompanyPrefix = null;
            this.assetType = null;

            base.SetSourceValidity();
            if (NumericValidator.IsDigitsOnly(this.SourceData) == false)
            {
                this.ErrorMessage = "Source data contains invalid digits - should be only digits 0-9 with no spaces";
                this.IsSourceDataValid = false;
            }
            if (this.IsSourceDataValid)
            {
                var graiString = this.SourceData;
                string graiSerialStringRemainder = null;
                // Expected layout is four identifier digits, fourteen key digits, then an optional
                // serial. For example, a 22-digit source leaves a 4-digit serial remainder, and
                // exactly 18 digits leaves an empty one.
                if (graiString.Length >= 18 && graiString.StartsWith("8003"))
                {
                    graiSerialStringRemainder = graiString.Substring(18);
                    graiString = graiString.Substring(4, 14);
                }
                else
                {
                    this.IsSourceDataValid = false;
                    this.ErrorMessage = "Unrecognised - should start with 8003 and be >= 18 digits";
                    return;
                }

                // The check digit is verified over all fourteen key digits before any are dropped.
                if (EpcGlobalValidator.IsCheckDigitCorrect(graiString) == false)
                {
                    this.IsSourceDataValid = false;
                    this.ErrorMessage = "Invalid Check Digit";
                    return;
                }

                // Keeps the 12 digits between the leading digit and the check digit; these hold
                // the company prefix followed by the asset type.
                graiString = graiString.Substring(1, 12);

                // The helper has already recorded the error, so a result of zero or less simply
                // ends validation.
                var gcpLength = this.GlobalCompanyPrefixLength(graiString);
                if (gcpLength <= 0)
                {
                    return;
                }

                var gcpString = graiString.Substring(0, gcpLength);
                var partition = this.PartitionForGcpLength(partitionTable, gcpLength);
                if (partition == null)
                {
                    this.IsSourceDataValid = false;
                    this.ErrorMessage = "Cannot find partition for: " + gcpString;
                    return;
                }

                // The asset type takes the digits left after the prefix, e.g. 5 digits after a
                // 7-digit prefix, keeping any leading zeros.
                var indicatorAndAssetTypeString = graiString.Substring(gcpLength);
                long assetType;
                if (!indicatorAndAssetTypeString.IsNumeric(out assetType))
                {
                    this.IsSourceDataValid = false;
                    this.ErrorMessage = "GRAI Source data contains non-numeric Asset Type";
                }
                else
                if (graiString.Length > 12)
                {
                    this.IsSourceDataValid = false;
                    this.ErrorMessage = "GRAI Asset Type contains too many digits";
                }
                else
                if (assetType >= (1L << partition.OtherBits))
                {
                    this.IsSourceDataValid = false;
                    this.ErrorMessage = "GRAI Asset Type is too big";
                }

                // -1 marks "no serial in the source"; any parsed serial is 0 or more.
                long serialNumberValue = -1;
                if (this.IsSourceDataValid)
                {
                    if (!string.IsNullOrEmpty(graiSerialStringRemainder))
                    {
                        if (!graiSerialStringRemainder.IsNumeric(out serialNumberValue))
                        {
                            this.IsSourceDataValid = false;
                            this.ErrorMessage = "Source data contains non-numeric serial number";
                        }
                        else
                        if (serialNumberValue >= 274877906944)
                        {
                            this.IsSourceDataValid = false;
                            this.ErrorMessage = "Source data contains Serial number that is too big";
                        }
                    }

                    // With user serialisation on, the source must not already carry a serial, and
                    // the counter's current value is used instead. With it off, the source must
                    // supply one, so the outcome depends on IsSerialisationEnabled at the time
                    // validation runs.
                    if (this.IsSerialisationEnabled)
                    {
                        if (serialNumberValue >= 0)
                        {
                            this.IsSourceDataValid = false;
                            this.ErrorMessage = "Source data already contains Serial Number.\n(Turn off User-serialisation to use this value)";
                        }
                        else
                        {
                            serialNumberValue = long.Parse(this.SerialNumber.Value);
                        }
                    }
                    else
                    {
                        if (serialNumberValue < 0)
                        {
                            this.IsSourceDataValid = false;
                            this.ErrorMessage = "Source Data does not contain a Serial Number.";
                        }
                    }
                }


                // Only a fully valid source overwrites the stored parts used by the EPC
                // properties.
                if (this.IsSourceDataValid)
                {
                    this.partition = partition;
                    this.globalCompanyPrefix = gcpString;
                    this.assetType = indicatorAndAssetTypeString;
                    this.serialNumberValue = serialNumberValue;
                }
            }
        }

        public override int RequiredTidLength => 2;

        public bool IsSerialisationRequired => false;

        public bool IsSerialisationEnabled { get; set; }

        public ISerialNumber SerialNumber
        {
            get
            {
                if (this.serialNumber == null)
                {
                    // Created on first access as a 38-bit numeric serial, matching the width
                    // EncodedEpcHex pads the serial to.
                    this.serialNumber = new GraiSerialNumber(38);
                }

                return this.serialNumber;
            }
        }

        public override bool PreviousValue()
        {
            if (!this.IsSerialisationEnabled)
            {
                // With serialisation off there is nothing to step, so the call reports success.
                // Stepping the counter does not change serialNumberValue until validation runs
                // again.
                return true;
            }

            return this.SerialNumber.Decrement();
        }

        public override bool NextValue()
        {
            if (!this.IsSerialisationEnabled)
            {
                return true;
            }

            return this.SerialNumber.Increment();
        }

        public int TagFilterValue { get; set; }

        public List<EpcGlobalFilterDefinition> TagFilters { get => this.tagFilters; }

        /// <summary>
        /// Only filter value 0 is offered for GRAI tags.
        /// </summary>
        private List<EpcGlobalFilterDefinition> tagFilters = new List<EpcGlobalFilterDefinition>()
        {
            new EpcGlobalFilterDefinition("0. All Others", 0)
        };

        public override bool IsTagValid(TargetTransponder tag)
        {
            return true;
        }

        public override string EncodedEpc
        {
            get
            {
                // URN form joins filter, prefix, asset type and serial with dots, e.g. 0, 1234567,
                // 00042 and 9 give urn:epc:tag:grai-96:0.1234567.00042.9.
                return string.Format("urn:epc:tag:grai-96:{0}.{1}.{2}.{3}",
                    this.TagFilterValue.ToString(),
                    this.globalCompanyPrefix,
                    this.assetType,
                    this.serialNumberValue.ToString()
                    );
            }
        }

        public override string EncodedEpcHex
        {
            get
            {
                // Eight fixed header bits, then a three-bit filter; a filter above 7 widens the
                // string and fails the length check.
                string headerString = "00110011" + Convert.ToString(this.TagFilterValue, 2).PadLeft(3, '0');

                if (this.partition == null)
                {
                    throw new Exception("Cannot find partition for: " + this.globalCompanyPrefix);
                }
                // Appends the 3-bit partition, the prefix in GcpBits, the asset type in OtherBits
                // and the serial in 38 bits; e.g. 8 + 3 + 3 + 24 + 20 + 38 = 96 for a 7-digit
                // prefix.
                var remainingBinaryString = headerString + Convert.ToString(this.partition.PartitionValue, 2).PadLeft(3, '0')
                    + Convert.ToString(long.Parse(this.globalCompanyPrefix), 2).PadLeft(this.partition.GcpBits, '0')
                    + Convert.ToString(long.Parse(this.assetType), 2).PadLeft(this.partition.OtherBits, '0')
                    + Convert.ToString(serialNumberValue, 2).PadLeft(38, '0');
                if (remainingBinaryString.Length != 96)
                {
                    throw new Exception("Derived EPC has wrong length");
                }
                return HexConverter.FromBinaryString(remainingBinaryString);
            }
        }

    }
}
