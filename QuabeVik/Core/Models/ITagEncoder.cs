namespace QuabeVik.Core.Models
{
    /// <summary>
    /// Turns validated source data into the EPC written to the target tag.
    /// </summary>
    public interface ITagEncoder
    {
        string Description { get; }
        string SourceInstruction { get; }
        string SourceData { get; set; }
        bool IsSourceDataValid { get; }
        string ErrorMessage { get; }
        TargetTransponder TargetTag { get; set; }
        int RequiredTidLength { get; }
        bool PreviousValue();
        bool NextValue();
        bool IsTagValid(TargetTransponder tag);
        string EncodedEpc { get; }
        string EncodedEpcHex { get; }
    }

    /// <summary>
    /// An encoder that can append the user's serial number.
    /// </summary>
    public interface IUserSerialisedTagEncoder
    {
        bool IsSerialisationRequired { get; }
        bool IsSerialisationEnabled { get; set; }
        ISerialNumber SerialNumber { get; }
    }

    /// <summary>
    /// An encoder whose source data can be padded to a valid length.
    /// </summary>
    public interface IPaddedInput
    {
        bool IsPaddingEnabled { get; set; }
        bool IsLeftPadded { get; set; }
        string DefaultPadCharacter { get; }
        string PadCharacter { get; set; }
        string PadCharacterDescription { get; }
        bool IsPadCharacterValid(string value);
    }

    /// <summary>
    /// An encoder whose source data is joined from several barcodes.
    /// </summary>
    public interface IMultiInput
    {
        bool IsMultiInputEnabled { get; set; }
        string InputSeparator { get; set; }
        string InputSeparatorDescription { get; }
        string DefaultInputSeparator { get; }
        int InputCount { get; }
        bool IsInputSeparatorValid(string value);
        string Join(string first, string second);
    }

    /// <summary>
    /// An EPCglobal encoder with a filter value.
    /// </summary>
    public interface IEpcGlobalFiltered
    {
        int TagFilterValue { get; set; }
        System.Collections.Generic.List<EpcGlobalFilterDefinition> TagFilters { get; }
    }

    /// <summary>
    /// A serial number kept per encoding.
    /// </summary>
    public interface ISerialNumber
    {
        string Value { get; set; }
        string HexValue { get; }
        string AutocorrectedValue { get; }
        string Description { get; }
        bool IsValidWhenPadded { get; }
        bool Increment();
        bool Decrement();
    }

    public interface ITagWriterConfiguration
    {
    }
}
