/*
 * A playing instance of an audio clip, addressed by stream id, with adjustable volume, pan,
 * playback rate and loop count.
 */
namespace Cyvator.qdex.Core.Services {

  public interface IQAudioStream : IQAudioPlayable, IQAudioStreamId {
    IQAudioClip   Clip          { get; }
    bool          PlayOnLoad    { get; }
    float         Volume        { get; set; }
    float         Pan           { get; set; }
    float         PlaybackRate  { get; set; }
    int           NumLoops      { get; set; }
    bool          IsPlaying     { get; }
  }

}
