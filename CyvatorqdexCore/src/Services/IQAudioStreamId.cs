/*
 * Identifies an audio stream by its integer stream id.
 */
namespace Cyvator.qdex.Core.Services {

  public interface IQAudioStreamId  {
    int   StreamId  { get; }

  }

}
