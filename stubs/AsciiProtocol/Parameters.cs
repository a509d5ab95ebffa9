// Replacement of the reader vendor's ASCII protocol library: the query and select parameters shared by the tag commands.
namespace TechnologySolutions.Rfid.AsciiProtocol.Parameters
{
    /// <summary>
    /// Which tags take part in the query round (unset values are not sent)
    /// </summary>
    public interface IQueryParameters
    {
        QuerySession? QuerySession { get; set; }
        QuerySelect? QuerySelect { get; set; }
        QueryTarget? QueryTarget { get; set; }

        /// <summary>
        /// Yes: tags the select mask does not match stay out of the round whatever their flags
        /// </summary>
        TriState? InventoryOnly { get; set; }
    }

    /// <summary>
    /// The Gen2 Select sent before the query (offset and length in bits, -1 = not set)
    /// </summary>
    public interface ISelectParameters
    {
        SelectAction? SelectAction { get; set; }
        SelectTarget? SelectTarget { get; set; }
        Databank? SelectBank { get; set; }
        string SelectData { get; set; }
        int SelectOffset { get; set; }
        int SelectLength { get; set; }
    }
}
