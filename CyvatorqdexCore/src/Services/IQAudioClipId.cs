/*
 * Identifies an audio clip by its integer sound id.
 */
namespace Cyvator.qdex.Core.Services {

  public interface IQAudioClipId  {
    int   SoundId   { get; }

  }

}
