/*
 * Plays embedded sound resources at an adjustable volume.
 */
namespace QuabeVik.Core
{
    public interface ISoundPlayer
    {
        double Volume { get; set; }
        void PlayEmbeddedResource(string resourceName);
    }
}
