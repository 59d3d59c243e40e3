using System;
using System.Collections.Generic;
using Android.Media;
using Android.OS;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Play.Droid.Services
{
    /// <summary>
    /// Android Audio track - uses MediaPlayer.
    /// </summary>
    public class QAudioTrack : QAudioTrackBase
    {
        private MediaPlayer mediaPlayer;

        /// <summary>
        /// Initialises a new instance of the QAudioTrack class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="settings">The track settings.</param>
        public QAudioTrack(string uri, QAudioTrackSettings settings = null) : base(uri, settings) { }

        /// <summary>
        /// Initialises a new instance of the QAudioTrack class.
        /// </summary>
        /// <param name="uris">An enumerable of URI strings to play in sequence.</param>
        /// <param name="settings">The track settings.</param>
        public QAudioTrack(IEnumerable<string> uris, QAudioTrackSettings settings = null) : base(uris, settings) { }

        /// <summary>
        /// Releases the unmanaged resources used by the QAudioTrack and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            UnloadMediaPlayer();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Plays this instance.
        /// </summary>
        public override void Play()
        {
            // Any earlier player is released first, so Play always restarts from a fresh
            // MediaPlayer.
            UnloadMediaPlayer();

            try
            {
                var uri = Android.Net.Uri.Parse(QUriUtilities.GetAbsoluteUri(Uri));
                mediaPlayer = new MediaPlayer();
                mediaPlayer.SetDataSource(QAndroidContext.CurrentContext, uri);
                mediaPlayer.Prepared += MediaPlayer_Prepared;
                mediaPlayer.Completion += MediaPlayer_Completed;
                // Preparation is asynchronous; settings and start happen in MediaPlayer_Prepared.
                mediaPlayer.PrepareAsync();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a bad URI fails silently for the caller.
                QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
            }
        }

        /// <summary>
        /// Plays this instance in a sequence.
        /// </summary>
        public override void PlayInSequence()
        {
            base.PlayInSequence();
            Play();
        }

        /// <summary>
        /// Pauses this instance.
        /// </summary>
        public override void Pause()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Pause();
            }
        }

        /// <summary>
        /// Resumes this instance.
        /// </summary>
        public override void Resume()
        {
            if (mediaPlayer != null)
            {
                SetValues();
                mediaPlayer.Start();
            }
            else
            {
                // With no player, for example after Stop or completion, Resume restarts playback
                // from the beginning.
                Play();
            }
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public override void Stop()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
                UnloadMediaPlayer();
                // Stop resets the sequence to its first URI.
                currentUriIndex = 0;
                isPlayingSequence = false;
            }
        }

        /// <summary>
        /// Seeks to a time.
        /// </summary>
        /// <param name="time">The time in seconds.</param>
        public override void SeekTo(float time)
        {
            if (mediaPlayer != null)
            {
                // MediaPlayer takes milliseconds: 2.5 s becomes 2500.
                mediaPlayer.SeekTo((int)(time * 1000));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is playing.
        /// </summary>
        /// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
        public override bool IsPlaying => mediaPlayer?.IsPlaying == true;

        /// <summary>
        /// Gets or sets the playback rate.
        /// </summary>
        /// <value>The playback rate.</value>
        public override float PlaybackRate
        {
            get => playbackRate;
            set
            {
                if (Math.Abs(playbackRate - value) > 0.0001f)
                {
                    playbackRate = value;

                    if (playbackRate < 50f)
                    {
                        playbackRate = 50f;
                    }
                    else if (playbackRate > 200f)
                    {
                        playbackRate = 200f;
                    }

                    // PlaybackParams exist only from Android M; below that the rate is stored but
                    // not applied.
                    if (mediaPlayer != null && (int)(Build.VERSION.SdkInt) >= (int)BuildVersionCodes.M)
                    {
                        var playbackParams = CreatePlaybackParams();
                        mediaPlayer.Pause();
                        mediaPlayer.PlaybackParams = playbackParams;

                        // HACK - workaround emulator bug where setting
                        //        playback rate while paused causes
                        //        running too fast and audio distortion
                        mediaPlayer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is looping.
        /// </summary>
        /// <value><c>true</c> if looping; otherwise, <c>false</c>.</value>
        public override bool Looping
        {
            get => looping;
            set
            {
                if (looping != value)
                {
                    looping = value;

                    if (mediaPlayer != null)
                    {
                        mediaPlayer.Looping = looping && !isPlayingSequence;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the pan.
        /// </summary>
        /// <value>The pan.</value>
        public override float Pan
        {
            get => pan;
            set
            {
                if (Math.Abs(pan - value) > 0.0001f)
                {
                    pan = value;

                    if (pan < -100f)
                    {
                        pan = -100f;
                    }
                    else if (pan > 100f)
                    {
                        pan = 100f;
                    }

                    SetVolume();
                }
            }
        }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>The volume.</value>
        public override float Volume
        {
            get => volume;
            set
            {
                if (Math.Abs(volume - value) > 0.0001f)
                {
                    volume = value;

                    if (volume < 0f)
                    {
                        volume = 0f;
                    }
                    else if (volume > 100f)
                    {
                        volume = 100f;
                    }

                    SetVolume();
                }
            }
        }

        /// <summary>
        /// Gets the duration in seconds, read from the media metadata.
        /// </summary>
        /// <value>The duration.</value>
        public override float Duration
        {
            get
            {
                // A negative value means not yet read; it is fetched once and cached. On failure
                // it stays negative and is retried on the next read.
                if (duration < 0)
                {
                    try
                    {
                        using (var uri = Android.Net.Uri.Parse(QUriUtilities.GetAbsoluteUri(Uri)))
                        {
                            using (var retriever = new MediaMetadataRetriever())
                            {
                                retriever.SetDataSource(QAndroidContext.CurrentContext, uri);
                                // Metadata duration is in milliseconds: "90500" becomes 90.5
                                // seconds.
                                duration = float.Parse(retriever.ExtractMetadata(MetadataKey.Duration)) / 1000;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                    }
                }
                return duration;
            }
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        public override float Position
        {
            get
            {
                if (mediaPlayer != null)
                {
                    return mediaPlayer.CurrentPosition / 1000f;
                }

                // -1 means there is no active player.
                return -1;
            }
        }

        private void UnloadMediaPlayer()
        {
            if (mediaPlayer != null)
            {
                // Handlers are detached before release so no late callback reaches a disposed
                // player.
                mediaPlayer.Prepared -= MediaPlayer_Prepared;
                mediaPlayer.Completion -= MediaPlayer_Completed;
                mediaPlayer.Release();
                mediaPlayer.Dispose();
                mediaPlayer = null;
            }
        }

        private void MediaPlayer_Prepared(object sender, EventArgs e)
        {
            if (mediaPlayer != null)
            {
                SetValues();
                // Values are applied before starting so volume, looping and speed hold from the
                // first sample.
                SeekTo(startPosition);
                mediaPlayer.Start();
            }
        }

        private void MediaPlayer_Completed(object sender, EventArgs e)
        {
            if (isPlayingSequence)
            {
                // Wraps around: with 3 URIs, the index after 2 is 0.
                currentUriIndex = (currentUriIndex + 1) % uris.Count;

                // Wrapping back to the first URI ends the sequence unless looping is on.
                if (currentUriIndex == 0 && !Looping)
                {
                    // Exit if we are no longer looping
                    return;
                }

                Play();
            }
            else
            {
                // A single track releases its player on completion, so Position then reports -1.
                UnloadMediaPlayer();
            }
        }

        private void SetValues()
        {
            if (mediaPlayer != null)
            {
                SetVolume();
                mediaPlayer.Looping = Looping && !isPlayingSequence;

                if ((int)(Build.VERSION.SdkInt) >= (int)BuildVersionCodes.M)
                {
                    mediaPlayer.PlaybackParams = CreatePlaybackParams();
                }
            }
        }

        private PlaybackParams CreatePlaybackParams()
        {
            var playbackParams = new PlaybackParams();
            playbackParams.SetAudioFallbackMode(PlaybackParams.AudioFallbackModeDefault);
            // Pitch stays fixed, so speed changes do not alter pitch.
            playbackParams.SetPitch(1f);
            playbackParams.SetSpeed(playbackRate / 100f);
            return playbackParams;
        }

        private void SetVolume()
        {
            if (mediaPlayer != null)
            {
                var channelVolumes = ChannelVolumes.Get(Volume, Pan);
                mediaPlayer.SetVolume(channelVolumes.LeftVolume / 100f, channelVolumes.RightVolume / 100f);
            }
        }
    }
}
