/*
 * Numeric serial counter for GRAI-96 encoding; it defaults to the 38-bit serial width
 * GraiTagEncoder pads to and reports Grai96 as its encoding.
 */
using System.Text;

namespace QuabeVik.Core.Models
{
    public class GraiSerialNumber : NumericSerialNumber
    {
        public GraiSerialNumber(int bitLength = 38) : base(bitLength)
        {
        }

        public override QuabeVik.Core.Enumerations.EncodingType Encoding
        {
            get { return QuabeVik.Core.Enumerations.EncodingType.Grai96; }
        }
    }
}
