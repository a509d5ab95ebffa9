/*
 * SGTIN-96 encoder that takes the serial number from the target tag's TID instead of from settings
 * or the source data. IsTagValid accepts only MVCS tags and stores that serial as it checks, so it
 * must run before the EPC is encoded.
 */
using System;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Enumerations;
namespace QuabeVik.Core.Models
{
    public class SgtinMvcsTagEncoder : SgtinTagEncoderBase
    {
        public override EncodingType Encoding => EncodingType.Sgtin96;

        public override string Description => "Encodes the tag with an EPCGlobal SGTIN-96 EPC using the UPC or GS1 GTIN key in the source data and the Serial Number from the MVCS Tag.";
        public override int RequiredTidLength { get; } = 6;

        public override bool IsTagValid(TargetTransponder tag)
        {
            if (tag.IsMVCS == false)
                return false;

            var serial = tag.SupportedTagType.ExtractBinaryMVCSSerialNumber(tag.TransponderIdentifier);
            if (serial == null)
                return false;
            
            serialNumberValue = Convert.ToInt64(serial, 2);

            return true;
        }
    }
}
