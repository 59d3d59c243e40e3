using System;
using System.Collections.Generic;

using Cyvator.qdex.Core.Services;

namespace Cyvator.qdex.Core.Numerics
{
    /// <summary>
    /// Static script-facing audio helpers; everything is forwarded to the audio service of the
    /// context.
    /// </summary>
    public static class audio
    {
        public static QAudioStreamSettings createStreamSettings()
        {
            return new QAudioStreamSettings();
        }

        public static QAudioTrackSettings createTrackSettings()
        {
            return new QAudioTrackSettings();
        }

        /// <summary>
        /// Loads an audio clip.
        /// </summary>
        /// <param name="uri">URI to audio clip.
        /// The audio clip can reside in the application's 
        /// assets directory by using the URI format
        /// "asset://folder/filename.wav" or in the user 
        /// storage space under the Data folder by using 
        /// the URI format
        /// "local://file/filename.wav".
        /// </param>
        /// <returns>Audio clip object.</returns>
        public static IQAudioClipId load(string uri)
        {
            return QContext.AudioService.Load(uri);
        }

        /// <summary>
        /// Unloads an audio clip.
        /// </summary>
        /// <param name="clip">The clip to unload.</param>
        /// <remarks>
        /// All playing streams associated with the clip are stopped.
        /// </remarks>
        public static void unload(IQAudioClip clip)
        {
            QContext.AudioService.Unload(clip);
        }

        /// <summary>
        /// Plays an audio clip.
        /// </summary>
        /// <param name="audioClipId">Audio clip to play.</param>
        /// <param name="settings">Audio stream settings.</param>
        public static IQAudioStreamId play(IQAudioClip audioClipId, QAudioStreamSettings settings = null)
        {
            return QContext.AudioService.Play(audioClipId, settings);
        }

        /// <summary>
        /// Plays an audio clip.
        /// </summary>
        /// <param name="uri">URI to audio clip.
        /// The audio clip can reside in the application's 
        /// assets directory by using the URI format
        /// "asset://folder/filename.wav" or in the user 
        /// storage space under the Data folder by using 
        /// the URI format
        /// "local://file/filename.wav".
        /// </param>
        /// <param name="settings">Audio track settings.</param>
        public static IQAudioTrackId play(string uri, QAudioTrackSettings settings = null)
        {
            // Plays directly from a uri as a track, without loading a clip first.
            return QContext.AudioService.Play(uri, settings);
        }

        /// <summary>
        /// Plays the table's string values in enumeration order as one track; keys are ignored.
        /// </summary>
        public static IQAudioTrackId playInSequence(IQTabularData uris, QAudioTrackSettings settings = null)
        {
            List<string> uriList = new List<string>();
            foreach (KeyValuePair<object, object> kvp in uris)
            {
                if (kvp.Value is string)
                {
                    uriList.Add((string)kvp.Value);
                }
                else
                {
                    // Any value that is not a string aborts the whole call before anything is
                    // played.
                    throw new ArgumentException(CoreResources.InvalidEmailRecipient);
                }
            }
            // An empty table gives an empty list, which is passed on as it is.
            return QContext.AudioService.PlayInSequence(uriList, settings);
        }

        /// <summary>
        /// Plays an audio stream.
        /// </summary>
        /// <param name="audioStreamId">Audio stream to play.</param>
        public static void play(IQAudioStreamId audioStreamId)
        {
            QContext.AudioService.Play(audioStreamId);
        }

        public static void play(IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.Play(audioTrackId);
        }

        /// <summary>
        /// Play a tone of numSamples length
        /// </summary>
        /// <param name="numSamples">Number of 44100 Hz samples to play, 
        /// e.g., 44100 is a one-second tone</param>
        /// <param name="action">The delegate that computes the sample values</param>
        /// <param name="args">The arguments for the delegate</param>
        public static string playTone(int numSamples, Action action, params object[] args)
        {
            // Samples are at 44100 Hz, so 22050 samples last half a second.
            return QContext.AudioService.PlayTone(numSamples, action, args);
        }

        /// <summary>
        /// Pause all audio streams.
        /// </summary>
        public static void pause()
        {
            QContext.AudioService.Pause();
        }

        /// <summary>
        /// Pause an audio stream.
        /// </summary>
        /// <param name="audioStreamId">Audio stream to pause.</param>
        public static void pause(IQAudioStreamId audioStreamId)
        {
            QContext.AudioService.Pause(audioStreamId);
        }

        public static void pause(IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.Pause(audioTrackId);
        }

        /// <summary>
        /// Resumes all audio streams that were previously paused.
        /// </summary>
        public static void resume()
        {
            QContext.AudioService.Resume();
        }

        /// <summary>
        /// Resume an audio stream that was previously paused.
        /// </summary>
        /// <param name="audioStreamId">Audio stream to resume.</param>
        public static void resume(IQAudioStreamId audioStreamId)
        {
            QContext.AudioService.Resume(audioStreamId);
        }

        public static void resume(IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.Resume(audioTrackId);
        }

        /// <summary>
        /// Stops all audio streams.
        /// </summary>
        public static void stop()
        {
            QContext.AudioService.Stop();
        }

        /// <summary>
        /// Stop an audio stream.
        /// </summary>
        /// <param name="audioStreamId">Audio stream to stop.</param>
        public static void stop(IQAudioStreamId audioStreamId)
        {
            QContext.AudioService.Stop(audioStreamId);
        }

        public static void stop(IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.Stop(audioTrackId);
        }

        /// <summary>
        /// Resets all audio streams and releases resources.
        /// </summary>
        public static void reset()
        {
            QContext.AudioService.Reset();
        }

        /// <summary>
        /// Time is passed through unchecked.
        /// </summary>
        public static void seekTo(float time, IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.SeekTo(time, audioTrackId);
        }

        /// <summary>
        /// Get the volume of an audio stream.
        /// </summary>
        /// <param name="audioStreamId">Audio stream to query.</param>
        /// <returns>Returns the volume of the audio stream.</returns>
        public static float getVolume(IQAudioStreamId audioStreamId)
        {
            return QContext.AudioService.GetVolume(audioStreamId);
        }

        public static float getVolume(IQAudioTrackId audioTrackId)
        {
            return QContext.AudioService.GetVolume(audioTrackId);
        }

        /// <summary>
        /// Set the volume of all audio streams.
        /// </summary>
        /// <param name="volume">The volume in the range [0,1].</param>
        public static void setVolume(float volume)
        {
            // Volume is expected in [0,1] and is not checked here.
            QContext.AudioService.SetVolume(volume);
        }

        /// <summary>
        /// Set the volume of an audio stream.
        /// </summary>
        /// <param name="volume">The volume in the range [0,1].</param>
        /// <param name="audioStreamId">Audio stream to set volume.</param>
        public static void setVolume(float volume, IQAudioStreamId audioStreamId)
        {
            QContext.AudioService.SetVolume(volume, audioStreamId);
        }

        public static void setVolume(float volume, IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.SetVolume(volume, audioTrackId);
        }

        /// <summary>
        /// Get the pan of an audio stream.
        /// </summary>
        /// <param name="audioStreamId">Audio stream to query.</param>
        /// <returns>Returns the pan of the audio stream.</returns>
        public static float getPan(IQAudioStreamId audioStreamId)
        {
            return QContext.AudioService.GetPan(audioStreamId);
        }

        public static float getPan(IQAudioTrackId audioTrackId)
        {
            return QContext.AudioService.GetPan(audioTrackId);
        }

        /// <summary>
        /// Set the pan of all audio streams.
        /// </summary>
        /// <param name="pan">The pan in the range [-1,1].
        /// -1 = extreme left, 1 = extreme right.</param>
        public static void setPan(float pan)
        {
            // Pan is expected in [-1,1] and is not checked here.
            QContext.AudioService.SetPan(pan);
        }

        /// <summary>
        /// Set the pan of an audio stream.
        /// </summary>
        /// <param name="pan">The pan in the range [-1,1].</param>
        /// <param name="audioStreamId">Audio stream to set pan.</param>
        public static void setPan(float pan, IQAudioStreamId audioStreamId)
        {
            QContext.AudioService.SetPan(pan, audioStreamId);
        }

        public static void setPan(float pan, IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.SetPan(pan, audioTrackId);
        }

        /// <summary>
        /// Get the playback rate of an audio stream.
        /// </summary>
        /// <param name="audioStreamId">Audio stream to query.</param>
        /// <returns>Returns the playback rate of the audio stream.</returns>
        public static float getPlaybackRate(IQAudioStreamId audioStreamId)
        {
            return QContext.AudioService.GetPlaybackRate(audioStreamId);
        }

        public static float getPlaybackRate(IQAudioTrackId audioTrackId)
        {
            return QContext.AudioService.GetPlaybackRate(audioTrackId);
        }

        /// <summary>
        /// Set the playback rate of an audio stream.
        /// </summary>
        /// <param name="playbackRate">The playback rate in the range [0,1].</param>
        /// <param name="audioStreamId">Audio stream to set playback rate.</param>
        public static void setPlaybackRate(float playbackRate, IQAudioStreamId audioStreamId)
        {
            QContext.AudioService.SetPlaybackRate(playbackRate, audioStreamId);
        }

        public static void setPlaybackRate(float playbackRate, IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.SetPlaybackRate(playbackRate, audioTrackId);
        }

        /// <summary>
        /// Get the number of loops an audio stream should play.
        /// </summary>
        /// <param name="audioStreamId">Audio stream to query.</param>
        /// <returns>Returns the number of loops.
        /// 0 = play just once, 
        /// >0 = play the specificed number of loops, 
        /// -1 = play forewer.</returns>
        public static int getNumLoops(IQAudioStreamId audioStreamId)
        {
            return QContext.AudioService.GetNumLoops(audioStreamId);
        }

        /// <summary>
        /// Tracks expose looping as a flag, while streams expose a loop count.
        /// </summary>
        public static bool getLooping(IQAudioTrackId audioTrackId)
        {
            return QContext.AudioService.GetLooping(audioTrackId);
        }

        /// <summary>
        /// Set the number of loops an audio streams should play.
        /// </summary>
        /// <param name="numLoops">Number of loops
        /// 0 = play just once, 
        /// >0 = play the specificed number of loops, 
        /// -1 = play forewer.
        /// </param>
        /// <param name="audioStreamId">AudioStreamId to set number of loops.</param>
        public static void setNumLoops(int numLoops, IQAudioStreamId audioStreamId)
        {
            // 0 plays once, a positive count plays that many loops, and -1 loops forever.
            QContext.AudioService.SetNumLoops(numLoops, audioStreamId);
        }

        public static void setLooping(bool looping, IQAudioTrackId audioTrackId)
        {
            QContext.AudioService.SetLooping(looping, audioTrackId);
        }

        public static bool isPlaying(IQAudioTrackId audioTrackId)
        {
            return QContext.AudioService.GetIsPlaying(audioTrackId);
        }

        public static float getDuration(IQAudioTrackId audioTrackId)
        {
            return QContext.AudioService.GetDuration(audioTrackId);
        }

        public static float getPosition(IQAudioTrackId audioTrackId)
        {
            return QContext.AudioService.GetPosition(audioTrackId);
        }
    }
}
