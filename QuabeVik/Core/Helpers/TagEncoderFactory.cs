/*
 * Returns a new encoder for each supported encoding type, one class per case. Any other value
 * throws NotImplementedException naming the type by its display description, so a new EncodingType
 * member needs a case here; SerialNumberFactory instead falls back to a hex serial number.
 */
using System;
using System.Text;
using QuabeVik.Core.Enumerations;
using QuabeVik.Core.Models;

namespace QuabeVik.Core.Helpers
{
    public static class TagEncoderFactory
    {
        public static ITagEncoder GetInstance(EncodingType encoding)
        {
            switch (encoding)
            {
                case EncodingType.Hex:
                    return new HexTagEncoder();

                case EncodingType.Ascii:
                    return new AsciiTagEncoder();

                case EncodingType.Sgtin96:
                    return new SgtinTagEncoder();

                case EncodingType.Sgtin96Mvcs:
                    return new SgtinMvcsTagEncoder();

                case EncodingType.Giai96:
                    return new GiaiTagEncoder();

                case EncodingType.Grai96:
                    return new GraiTagEncoder();

                default:
                    throw new NotImplementedException(string.Format("Encoder type {0} not implemented yet!", encoding.GetDescription()));
            }
        }
    }
}
