/*
 * Base for all tag encoders. Assigning SourceData re-runs SetSourceValidity straight away, and
 * each override shown calls this version first and then narrows IsSourceDataValid and
 * ErrorMessage.
 */
using QuabeVik.Core.Enumerations;
using TechnologySolutions.Rfid.AsciiProtocol;

namespace QuabeVik.Core.Models
{
    public abstract class TagEncoderBase : ITagEncoder
    {
        protected string sourceData;

        public abstract EncodingType Encoding { get; }
        public abstract string Description { get; }
        public abstract string SourcePrompt { get; }
        public abstract string SourceInstruction { get; }
        public bool IsISO => false;
        public IAsciiCommander Commander { get; set; }
        public string ErrorMessage { get; set; }
        public string SourceData
        {
            get { return this.sourceData; }
            set
            {
                this.sourceData = value;
                SetSourceValidity();
            }
        }

        public bool IsSourceDataValid { get; protected set; }

        protected virtual void SetSourceValidity()
        {
            // Validation Rules: OVERRIDE
            IsSourceDataValid = SourceData != null;
            if (!IsSourceDataValid)
                ErrorMessage = "No Source Data!";
        }

        public TargetTransponder TargetTag { get; set; }

        public abstract int RequiredTidLength {get;}
        /// <summary>
        /// These defaults report success without stepping anything; encoders that serialise
        /// override them.
        /// </summary>
        public virtual bool PreviousValue() => true;
        public virtual bool NextValue() => true;
        /// <summary>
        /// Clearing SourceData goes through its setter, so validation runs again, and this base
        /// version then marks the source invalid.
        /// </summary>
        public void Reset()
        {
            SourceData = null;
            TargetTag = null;
        }

        public abstract bool IsTagValid(TargetTransponder tag);

        public abstract string EncodedEpc { get;}
        public abstract string EncodedEpcHex { get;}
    }
}
