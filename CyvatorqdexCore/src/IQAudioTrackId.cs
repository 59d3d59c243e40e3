/*
 * Declares a single read-only integer id for an audio track.
 */
namespace Cyvator.qdex.Core
{
    public interface IQAudioTrackId
    {
        int TrackId { get; }
    }
}
