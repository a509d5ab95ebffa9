/*
 * Creates the serial number model for an encoding, each with a fixed size argument; any encoding
 * without a case, such as Sgtin96Mvcs or Giai96, gets the same HexSerialNumber(8) as Hex.
 */
using System.Text;
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Models;

namespace QuabeVik.Core.Helpers
{
    public static class SerialNumberFactory
    {
        public static ISerialNumber GetInstance(EncodingType encoding)
        {
            switch (encoding)
            {
                case EncodingType.Hex:
                    return new HexSerialNumber(8);
                case EncodingType.Ascii:
                    return new AsciiSerialNumber(6);
                case EncodingType.Sgtin96:
                    return new SgtinSerialNumber(38);
                case EncodingType.Grai96:
                    return new GraiSerialNumber(38);
                default:
                    return new HexSerialNumber(8);
            }
        }
    }
}
