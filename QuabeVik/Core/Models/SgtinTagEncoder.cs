using QuabeVik.Core.Helpers;
using QuabeVik.Core.Enumerations;

namespace QuabeVik.Core.Models
{
    /// <summary>
    /// SGTIN-96 encoder whose serial number comes either from the barcode or from the user's serial
    /// counter in settings.
    /// </summary>
    public class SgtinTagEncoder : SgtinTagEncoderBase, IUserSerialisedTagEncoder
    {
        public override EncodingType Encoding => EncodingType.Sgtin96;

        public override string Description => "Encodes the tag with an EPCGlobal SGTIN-96 EPC using the UPC or GS1 GTIN key in the source data and the Serial Number from the Settings.";

        ISerialNumber serialNumber;

        protected override void SetSourceValidity()
        {
            base.SetSourceValidity();

            if (IsSourceDataValid)
            {
                // is serial number already in source data?
                if (IsSerialisationEnabled)
                {
                    // source already has serial number (which can happen if we have resumed a partially complete write)
                    // but we are doing user serialisation, throw an error
                    if (serialNumberValue >= 0)
                    {
                        IsSourceDataValid = false;
                        ErrorMessage = "Source data already contains Serial Number.\n(Turn off User-serialisation to use this value)";
                        return;
                    }

                    // SerialNumber.Value can still be unparsable here; a valid stored value is
                    // enforced only by the constructor's autocorrection.
                    serialNumberValue = long.Parse(SerialNumber.Value);
                }

                else
                {
                    // source data does not contain serial number (this can happen if we have resumed a partically complete write or are using a reader with 2 encoders)
                    // but we aren't doing user serialisation, throw an error
                    if (serialNumberValue < 0)
                    {
                        // Without user serialisation, the scanned data must supply the serial.
                        IsSourceDataValid = false;
                        ErrorMessage =  $"Source Data does not contain a Serial Number.";
                    }
                }
            }
        }

        public override int RequiredTidLength { get; } = 2; // ignores mVCS filter

        public bool IsSerialisationRequired { get; } = false;
        public bool IsSerialisationEnabled { get; set; } = false;
        public ISerialNumber SerialNumber
        {
            get
            {
                if (serialNumber == null)
                    serialNumber = new SgtinSerialNumber();
                return serialNumber;
            }
        }

        public override bool PreviousValue()
        {
            if (!IsSerialisationEnabled)
                return true;

            return SerialNumber.Decrement();
        }

        public override bool NextValue()
        {
            if (!IsSerialisationEnabled)
                return true;

            return SerialNumber.Increment();
        }

        public override bool IsTagValid(TargetTransponder tag) => true; // Accepts any transponder as a possible target tag
    }
}
