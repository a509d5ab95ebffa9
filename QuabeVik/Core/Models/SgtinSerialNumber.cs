/*
 * Numeric serial number saved under the Sgtin96 encoding, 38 bits wide unless another width is
 * given.
 */
using System.Numerics;
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Enumerations;

namespace QuabeVik.Core.Models
{
    public class SgtinSerialNumber : NumericSerialNumber
    {
        public SgtinSerialNumber(int bitLength = 38) : base(bitLength) {}
        public override EncodingType Encoding => EncodingType.Sgtin96;
    }

}
