/*
 * Audio contract with two playback kinds: clips loaded once and played as streams addressed by
 * IQAudioStreamId, and URI-based tracks addressed by IQAudioTrackId. Pause, resume, stop, volume
 * and pan setters each have overloads with no id, a stream id or a track id. Streams carry a loop
 * count while tracks carry a looping flag, and seeking, duration, position and playing state exist
 * only for tracks.
 */
using Cyvator.qdex.Core.Bindings;
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Services {

  public interface IQAudioService : IDisposable {

    void  Reset();

    /// <summary>
    /// Returns a clip id that is later passed to Play and Unload.
    /// </summary>
    IQAudioClipId Load( string uri );
    void          Unload( IQAudioClipId audioClip );
    /// <summary>
    /// Plays a loaded clip as a stream; the returned stream id addresses later pause, volume, pan,
    /// rate and loop calls.
    /// </summary>
    IQAudioStreamId      Play( IQAudioClipId audioClipId, QAudioStreamSettings settings = null );
    IQAudioTrackId      Play( string uri, QAudioTrackSettings settings = null );
    /// <summary>
    /// Plays the given URIs in sequence under one returned track id.
    /// </summary>
    IQAudioTrackId      PlayInSequence( IEnumerable<string> uris, QAudioTrackSettings settings = null );
    void                Play( IQAudioStreamId audioStreamId );
    void                Play( IQAudioTrackId audioTrackId );
    string              PlayTone( int numSamples, Action action, params object[] args );


    void  Pause();
    void  Pause( IQAudioStreamId audioStreamId );
    void  Pause( IQAudioTrackId audioChannelId );

    void  Resume();
    void  Resume( IQAudioStreamId audioStreamId );
    void  Resume( IQAudioTrackId audioTrackId );

    void  Stop();
    void  Stop( IQAudioStreamId audioStreamId );
    void  Stop( IQAudioTrackId audioTrackId );

    float   GetVolume( IQAudioStreamId audioStreamId );
    float   GetVolume( IQAudioTrackId audioTrackId );

    void    SetVolume( float volume ); // All tracks
    void    SetVolume( float volume, IQAudioStreamId audioStreamId );
    void    SetVolume( float volume, IQAudioTrackId audioTrackId );

    float   GetPan( IQAudioStreamId audioStreamId );
    float   GetPan( IQAudioTrackId audioTrackId);

    void    SetPan( float pan ); // All tracks
    void    SetPan( float pan, IQAudioStreamId audioStreamId );
    void    SetPan( float pan, IQAudioTrackId audioTrackId );

    float   GetPlaybackRate( IQAudioStreamId audioStreamId );
    float   GetPlaybackRate( IQAudioTrackId audioTrackId );

    void    SetPlaybackRate( float playbackRate, IQAudioStreamId audioStreamId );
    void    SetPlaybackRate( float playbackRate, IQAudioTrackId audioTrackId );

    int   GetNumLoops( IQAudioStreamId audioStreamId );

    bool  GetLooping( IQAudioTrackId audioTrackId );

    void  SetLooping( bool looping ); // All tracks
    void  SetNumLoops( int numLoops, IQAudioStreamId audioStreamId );
    void  SetLooping( bool looping, IQAudioTrackId audioTrackId );

    void SeekTo( float time, IQAudioTrackId audioTrackId );

    bool GetIsPlaying( IQAudioTrackId audioTrackId );
    float GetDuration( IQAudioTrackId audioTrackId );
    float GetPosition( IQAudioTrackId audioTrackId );
  }

}
