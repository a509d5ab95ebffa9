/*
 * Which side of a value the padding characters go on.
 */
namespace QuabeVik.Core.Enumerations
{
    public enum PadLocation
    {
        Left,
        Right
    }
}
