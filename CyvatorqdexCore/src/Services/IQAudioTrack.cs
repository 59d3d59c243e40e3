/*
 * URI-based playable track addressed by track id, with adjustable volume, pan, rate and looping,
 * plus duration, position and seeking.
 */
namespace Cyvator.qdex.Core.Services {

  public interface IQAudioTrack : IQAudioPlayable, IQAudioTrackId {

    string      Uri             { get; }
    float       Volume          { get; set; }
    float       Pan             { get; set; }
    float       PlaybackRate    { get; set; }
    bool        Looping         { get; set; }
    bool        IsPlaying       { get; }
    float       Duration        { get; }
    float       Position        { get; }

    void        SeekTo( float time );
    void        PlayInSequence();

  }
}
