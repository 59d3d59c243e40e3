/*
 * Keeps audio clips, streams and tracks in three dictionaries of weak references keyed by their
 * numeric ids. Every id-based query or control call goes through shared lookup helpers, which
 * ignore null ids, unknown keys and collected targets. Calls made without an id apply to every
 * live stream and then every live track. The methods here only read and clear the registries.
 * Reset, which Dispose also runs, stops and disposes whatever is still alive, cancels each
 * recorded tone task and empties every registry.
 */
using Cyvator.qdex.Core.Utilities;
using System;
using System.Collections.Generic;
using Unity;

namespace Cyvator.qdex.Core.Services
{
    public abstract class QAudioServiceBase : IQAudioService
    {
        #region Private Members
        /// <summary>
        /// Resolved once in the constructor and used by Reset to cancel each id in toneIds.
        /// </summary>
        protected IQTaskService taskService;

        /// <summary>
        /// Keyed by IQAudioClipId.SoundId. A weak reference lets an entry outlive its clip;
        /// TryGetTarget then fails, and every lookup treats the id as absent.
        /// </summary>
        protected Dictionary<int, WeakReference<IQAudioClip>> clips;
        /// <summary>
        /// Keyed by IQAudioStreamId.StreamId, with the same weak-reference behaviour as clips.
        /// </summary>
        protected Dictionary<int, WeakReference<IQAudioStream>> streams;
        /// <summary>
        /// Keyed by IQAudioTrackId.TrackId, with the same weak-reference behaviour as clips.
        /// </summary>
        protected Dictionary<int, WeakReference<IQAudioTrack>> tracks;
        /// <summary>
        /// Task ids passed to the task service's CancelTask on Reset; a duplicate id is passed once
        /// for each time it appears.
        /// </summary>
        protected List<string> toneIds;
        #endregion Private Members

        #region Constants
        public const float Epsilon = 0.0001f;
        protected const int NumChannels = 16;
        #endregion Constants

        #region Public Interface
        public QAudioServiceBase()
        {
            clips = new Dictionary<int, WeakReference<IQAudioClip>>();
            streams = new Dictionary<int, WeakReference<IQAudioStream>>();
            tracks = new Dictionary<int, WeakReference<IQAudioTrack>>();
            toneIds = new List<string>();
            // The container must be able to resolve IQTaskService before any audio service is
            // constructed, or Unity's Resolve throws here.
            taskService = QContext.Container.Resolve<IQTaskService>();
        }

        public abstract IQAudioClipId Load(string uri);

        public abstract IQAudioStreamId Play(IQAudioClipId audioClipId, QAudioStreamSettings settings = null);

        public abstract IQAudioTrackId Play(string uri, QAudioTrackSettings settings = null);

        public abstract IQAudioTrackId PlayInSequence(IEnumerable<string> uris, QAudioTrackSettings settings = null);

        public abstract string PlayTone(int numSamples, Action action, params object[] args);

        protected virtual void Dispose(bool disposing)
        {
            // Reset runs whatever the value of the disposing flag.
            Reset();
        }

        /// <summary>
        /// The order is tracks, then streams, then clips, then tones, so streams, which each hold a
        /// Clip reference, are stopped and disposed before any clip is disposed. Only
        /// ObjectDisposedException is caught. Any other exception from Stop or Dispose leaves the
        /// rest of that loop, the matching Clear and all later steps unrun.
        /// </summary>
        public virtual void Reset()
        {
            // Tracks
            foreach (var trackRef in tracks.Values)
            {
                // A collected track is skipped here but is still removed by the Clear below.
                if (trackRef.TryGetTarget(out var track))
                {
                    // Weak refs don't hold resources alive, so we must explict stop and dispose the underlying resources here even
                    // if they have been out of scope for a while (if we didn't clean up like this then the resources would just leak)
                    try
                    {
                        track.Stop();
                        track.Dispose();
                    }
                    catch (ObjectDisposedException e)
                    {
                        // Recently, these would occasionally get thrown, but since these objects are about to be destroyed anyway, 
                        // it doesn't matter if they're already disposed or not
                        QLog.Write(this, e.Message + e.StackTrace, QLogLevel.Warning);
                    }
                }
            }

            // Removes every entry, including those whose targets were already collected, so ids
            // issued earlier no longer resolve.
            tracks.Clear();

            // Streams
            foreach (var streamRef in streams.Values)
            {
                if (streamRef.TryGetTarget(out var stream))
                {
                    // Weak refs don't hold resources alive, so we must explict stop and dispose the underlying resources here even
                    // if they have been out of scope for a while (if we didn't clean up like this then the resources would just leak)
                    try
                    {
                        stream.Stop();
                        stream.Dispose();
                    }
                    catch (ObjectDisposedException e)
                    {
                        // Recently, these would occasionally get thrown, but since these objects are about to be destroyed anyway, 
                        // it doesn't matter if they're already disposed or not
                        QLog.Write(this, e.Message + e.StackTrace, QLogLevel.Warning);
                    }
                }
            }

            streams.Clear();

            // Loaded clips
            foreach (var clipRef in clips.Values)
            {
                if (clipRef.TryGetTarget(out var clip))
                {
                    // Weak refs don't hold resources alive, so we must explict dispose the underlying resources here even
                    // if they have been out of scope for a while (if we didn't clean up like this then the resources would just leak)
                    try
                    {
                        // Clips get no Stop call; Dispose alone releases them.
                        clip.Dispose();
                    }
                    catch (ObjectDisposedException e)
                    {
                        // Recently, these would occasionally get thrown, but since these objects are about to be destroyed anyway, 
                        // it doesn't matter if they're already disposed or not
                        QLog.Write(this, e.Message + e.StackTrace, QLogLevel.Warning);
                    }
                }
            }

            // Emptied even for clips that were already collected.
            clips.Clear();

            // Tones
            foreach (var toneId in toneIds)
            {
                // Stop the tone if its playing
                taskService.CancelTask(toneId);
            }

            toneIds.Clear();
        }

        /// <summary>
        /// Virtual here, unlike in the clip and playable bases, so a derived service can extend
        /// disposal.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls the clip's Unload but keeps its registry entry, so the same id still resolves
        /// afterwards and Reset will still dispose the clip. A null id, an unknown SoundId or a
        /// collected clip does nothing.
        /// </summary>
        public void Unload(IQAudioClipId audioClipId)
        {
            if (audioClipId != null && clips.ContainsKey(audioClipId.SoundId))
            {
                if (clips[audioClipId.SoundId].TryGetTarget(out var audioClip))
                {
                    audioClip.Unload();
                }
            }
        }

        /// <summary>
        /// Starts playback of a registered stream by id; an unknown or collected id is silently
        /// ignored, as in every InvokeOn helper.
        /// </summary>
        public void Play(IQAudioStreamId audioStreamId)
        {
            InvokeOnStream(audioStreamId, (stream) =>
            {
                stream.Play();
            });
        }

        /// <summary>
        /// Track counterpart of Play by stream id, with the same silent handling of a miss.
        /// </summary>
        public void Play(IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack(audioTrackId, (track) =>
            {
                track.Play();
            });
        }
        #endregion Public Interface

        #region Internal Helpers
        /// <summary>
        /// Returns null for a null id, an unregistered SoundId or a clip that was already
        /// collected, because a failed TryGetTarget sets its out value to null.
        /// </summary>
        protected IQAudioClip GetAudioClip(IQAudioClipId audioClipId)
        {
            IQAudioClip ret = null;

            if (audioClipId != null && clips.ContainsKey(audioClipId.SoundId))
            {
                clips[audioClipId.SoundId].TryGetTarget(out ret);
            }

            return ret;
        }

        /// <summary>
        /// Same null-on-miss rule as GetAudioClip, keyed by StreamId.
        /// </summary>
        protected IQAudioStream GetAudioStream(IQAudioStreamId audioStreamId)
        {
            IQAudioStream ret = null;

            if (audioStreamId != null && streams.ContainsKey(audioStreamId.StreamId))
            {
                streams[audioStreamId.StreamId].TryGetTarget(out ret);
            }

            return ret;
        }

        /// <summary>
        /// Same null-on-miss rule, keyed by TrackId.
        /// </summary>
        protected IQAudioTrack GetAudioTrack(IQAudioTrackId audioTrackId)
        {
            IQAudioTrack ret = null;

            if (audioTrackId != null && tracks.ContainsKey(audioTrackId.TrackId))
            {
                tracks[audioTrackId.TrackId].TryGetTarget(out ret);
            }

            return ret;
        }

        /// <summary>
        /// Returns default(TResult) on any miss, and callers cannot tell that from a real value.
        /// For example, GetVolume on a collected stream yields 0f, the same result as a live stream
        /// whose volume is 0.
        /// </summary>
        private TResult InvokeReturnOnStream<TResult>(IQAudioStreamId audioStreamId, Func<IQAudioStream, TResult> func)
        {
            TResult result = default(TResult);

            if (audioStreamId != null && streams.ContainsKey(audioStreamId.StreamId) && 
                streams[audioStreamId.StreamId].TryGetTarget(out var stream))
            {
                result = func(stream);
            }

            return result;
        }

        /// <summary>
        /// Track counterpart: GetIsPlaying on an unknown track id returns false, and GetDuration
        /// returns 0f.
        /// </summary>
        private TResult InvokeReturnOnTrack<TResult>(IQAudioTrackId audioTrackId, Func<IQAudioTrack, TResult> func)
        {
            TResult result = default(TResult);

            if (audioTrackId != null && tracks.ContainsKey(audioTrackId.TrackId) && 
                tracks[audioTrackId.TrackId].TryGetTarget(out var track))
            {
                result = func(track);
            }

            return result;
        }

        /// <summary>
        /// Runs the action only when the id is non-null and registered and its stream is still
        /// alive; otherwise nothing happens and no error is raised.
        /// </summary>
        private void InvokeOnStream(IQAudioStreamId audioStreamId, Action<IQAudioStream> action)
        {
            if (audioStreamId != null && streams.ContainsKey(audioStreamId.StreamId) && 
                streams[audioStreamId.StreamId].TryGetTarget(out var stream))
            {
                action(stream);
            }
        }

        /// <summary>
        /// Track counterpart of InvokeOnStream, with the same silent-miss rule.
        /// </summary>
        private void InvokeOnTrack(IQAudioTrackId audioTrackId, Action<IQAudioTrack> action)
        {
            if (audioTrackId != null && tracks.ContainsKey(audioTrackId.TrackId) && 
                tracks[audioTrackId.TrackId].TryGetTarget(out var track))
            {
                action(track);
            }
        }

        /// <summary>
        /// Visits every live stream; entries whose target was collected are skipped but stay in the
        /// dictionary.
        /// </summary>
        private void InvokeOnAllStreams(Action<IQAudioStream> action)
        {
            streams.Values.ForEach((streamRef) =>
            {
                if (streamRef.TryGetTarget(out var stream))
                {
                    action(stream);
                }
            });
        }

        /// <summary>
        /// Same skipping rule as InvokeOnAllStreams, applied to tracks.
        /// </summary>
        private void InvokeOnAllTracks(Action<IQAudioTrack> action)
        {
            tracks.Values.ForEach((trackRef) =>
            {
                if (trackRef.TryGetTarget(out var track))
                {
                    action(track);
                }
            });
        }

        /// <summary>
        /// Passes the value as a separate argument, so the lambdas at call sites take it as a
        /// parameter instead of capturing it.
        /// </summary>
        private void InvokeOnStream<V>(IQAudioStreamId audioStreamId, Action<IQAudioStream, V> action, V value)
        {
            if (audioStreamId != null && streams.ContainsKey(audioStreamId.StreamId) && 
                streams[audioStreamId.StreamId].TryGetTarget(out var stream))
            {
                action(stream, value);
            }
        }

        private void InvokeOnTrack<V>(IQAudioTrackId audioTrackId, Action<IQAudioTrack, V> action, V value)
        {
            if (audioTrackId != null && tracks.ContainsKey(audioTrackId.TrackId) && 
                tracks[audioTrackId.TrackId].TryGetTarget(out var track))
            {
                action(track, value);
            }
        }

        private void InvokeOnAllStreams<V>(Action<IQAudioStream, V> action, V value)
        {
            streams.Values.ForEach((streamRef) =>
            {
                if (streamRef.TryGetTarget(out var stream))
                {
                    action(stream, value);
                }
            });
        }

        private void InvokeOnAllTracks<V>(Action<IQAudioTrack, V> action, V value)
        {
            tracks.Values.ForEach((trackRef) =>
            {
                if (trackRef.TryGetTarget(out var track))
                {
                    action(track, value);
                }
            });
        }
        #endregion Internal Helpers
        
        #region Volume
        /// <summary>
        /// Reads through InvokeReturnOnStream, so a null or stale id returns 0f.
        /// </summary>
        public float GetVolume(IQAudioStreamId audioStreamId)
        {
            return InvokeReturnOnStream<float>(audioStreamId, (stream) => 
            {
                return stream.Volume;
            });
        }

        public float GetVolume(IQAudioTrackId audioTrackId)
        {
            return InvokeReturnOnTrack<float>(audioTrackId, (track) => 
            {
                return track.Volume;
            });
        }

        /// <summary>
        /// Applies one volume to every live stream and then to every live track. Nothing is stored,
        /// so streams or tracks registered later keep their own volume.
        /// </summary>
        public void SetVolume(float volume)
        {
            InvokeOnAllStreams<float>((stream, vol) =>
            {
                stream.Volume = vol;
            }, volume);

            InvokeOnAllTracks<float>((track, vol) =>
            {
                track.Volume = vol;
            }, volume);
        }

        /// <summary>
        /// Only the named stream changes; a stale id leaves every volume untouched.
        /// </summary>
        public void SetVolume(float volume, IQAudioStreamId audioStreamId)
        {
            InvokeOnStream<float>(audioStreamId, (stream, vol) => 
            {
                stream.Volume = vol;
            }, volume);
        }

        public void SetVolume(float volume, IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack<float>(audioTrackId, (track, vol) => 
            {
                track.Volume = vol;
            }, volume);
        }

        /// <summary>
        /// Pan reads follow the same 0f-on-miss rule as volume reads.
        /// </summary>
        public float GetPan(IQAudioStreamId audioStreamId)
        {
            return InvokeReturnOnStream<float>(audioStreamId, (stream) =>
            {
                return stream.Pan;
            });
        }

        public float GetPan(IQAudioTrackId audioTrackId)
        {
            return InvokeReturnOnTrack<float>(audioTrackId, (track) =>
            {
                return track.Pan;
            });
        }

        /// <summary>
        /// Same fan-out as SetVolume: streams first, then tracks.
        /// </summary>
        public void SetPan(float pan)
        {
            InvokeOnAllStreams<float>((stream, p) =>
            {
                stream.Pan = p;
            }, pan);

            InvokeOnAllTracks<float>((track, p) =>
            {
                track.Pan = p;
            }, pan);
        }

        /// <summary>
        /// Only the named stream's pan changes.
        /// </summary>
        public void SetPan(float pan, IQAudioStreamId audioStreamId)
        {
            InvokeOnStream<float>(audioStreamId, (stream, p) =>
            {
                stream.Pan = p;
            }, pan);
        }

        public void SetPan(float pan, IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack<float>(audioTrackId, (track, p) =>
            {
                track.Pan = p;
            }, pan);
        }
        #endregion Volume

        #region PlaybackRate
        public float GetPlaybackRate(IQAudioStreamId audioStreamId)
        {
            return InvokeReturnOnStream<float>(audioStreamId, (stream) => 
            {
                return stream.PlaybackRate;
            });
        }

        public float GetPlaybackRate(IQAudioTrackId audioTrackId)
        {
            return InvokeReturnOnTrack<float>(audioTrackId, (track) => 
            {
                return track.PlaybackRate;
            });
        }

        /// <summary>
        /// No overload sets the rate on everything at once, so rate changes go one id at a time.
        /// </summary>
        public void SetPlaybackRate(float playbackRate, IQAudioStreamId audioStreamId)
        {
            InvokeOnStream<float>(audioStreamId, (stream, rate) =>
            {
                stream.PlaybackRate = rate;
            }, playbackRate);
        }

        public void SetPlaybackRate(float playbackRate, IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack<float>(audioTrackId, (track, rate) =>
            {
                track.PlaybackRate = rate;
            }, playbackRate);
        }

        #endregion PlaybackRate

        #region Looping
        /// <summary>
        /// Streams expose a loop count while tracks expose a flag. GetNumLoops returns 0 for an
        /// unknown stream, which is the same value SetLooping(false) writes.
        /// </summary>
        public int GetNumLoops(IQAudioStreamId audioStreamId)
        {
            return InvokeReturnOnStream<int>(audioStreamId, (stream) =>
            {
                return stream.NumLoops;
            });
        }

        public bool GetLooping(IQAudioTrackId audioTrackId)
        {
            return InvokeReturnOnTrack<bool>(audioTrackId, (track) =>
            {
                return track.Looping;
            });
        }

        /// <summary>
        /// Maps one flag onto two shapes: live streams get NumLoops set to -1 for true or 0 for
        /// false, and live tracks get the bool itself. For example, SetLooping(true) sets every
        /// stream's NumLoops to -1 and every track's Looping to true.
        /// </summary>
        public void SetLooping(bool looping)
        {
            var setNumLoops = new Action<IQAudioStream, int>((stream, numLoops) =>
            {
                stream.NumLoops = numLoops;
            });

            InvokeOnAllStreams<int>(setNumLoops, looping ? -1 : 0);

            InvokeOnAllTracks<bool>((track, loop) =>
            {
                track.Looping = loop;
            }, looping);
        }

        /// <summary>
        /// Writes the count through unchecked, including negative values.
        /// </summary>
        public void SetNumLoops(int numLoops, IQAudioStreamId audioStreamId)
        {
            InvokeOnStream<int>(audioStreamId, (stream, loops) =>
            {
                stream.NumLoops = loops;
            }, numLoops);
        }

        public void SetLooping(bool looping, IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack<bool>(audioTrackId, (track, loop) =>
            {
                track.Looping = loop;
            }, looping);
        }
        #endregion Looping

        #region Misc
        /// <summary>
        /// Playing state, duration and position are exposed only for tracks; a missing track reads
        /// as false or 0f.
        /// </summary>
        public bool GetIsPlaying(IQAudioTrackId audioTrackId)
        {
            return InvokeReturnOnTrack<bool>(audioTrackId, (track) =>
            {
                return track.IsPlaying;
            });
        }

        public float GetDuration(IQAudioTrackId audioTrackId)
        {
            return InvokeReturnOnTrack<float>(audioTrackId, (track) =>
            {
                return track.Duration;
            });
        }

        public float GetPosition(IQAudioTrackId audioTrackId)
        {
            return InvokeReturnOnTrack<float>(audioTrackId, (track) =>
            {
                return track.Position;
            });
        }
        #endregion Misc

        #region Transport Controls
        /// <summary>
        /// Pauses streams before tracks; Resume and Stop follow the same order.
        /// </summary>
        public void Pause()
        {
            InvokeOnAllStreams((stream) =>
            {
                stream.Pause();
            });

            InvokeOnAllTracks((track) =>
            {
                track.Pause();
            });
        }

        /// <summary>
        /// Pauses one stream by id; an unregistered id is ignored.
        /// </summary>
        public void Pause(IQAudioStreamId audioStreamId)
        {
            InvokeOnStream(audioStreamId, (stream) =>
            {
                stream.Pause();
            });
        }

        public void Pause(IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack(audioTrackId, (track) =>
            {
                track.Pause();
            });
        }

        /// <summary>
        /// Calls Resume on every live stream and then on every live track, without checking whether
        /// each was paused.
        /// </summary>
        public void Resume()
        {
            InvokeOnAllStreams((stream) =>
            {
                stream.Resume();
            });

            InvokeOnAllTracks((track) =>
            {
                track.Resume();
            });
        }

        public void Resume(IQAudioStreamId audioStreamId)
        {
            InvokeOnStream(audioStreamId, (stream) =>
            {
                stream.Resume();
            });
        }

        public void Resume(IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack(audioTrackId, (track) =>
            {
                track.Resume();
            });
        }

        /// <summary>
        /// Stops without disposing or unregistering anything, unlike Reset, so every id stays valid
        /// for a later Play.
        /// </summary>
        public void Stop()
        {
            InvokeOnAllStreams((stream) =>
            {
                stream.Stop();
            });

            InvokeOnAllTracks((track) =>
            {
                track.Stop();
            });
        }

        public void Stop(IQAudioStreamId audioStreamId)
        {
            InvokeOnStream(audioStreamId, (stream) =>
            {
                stream.Stop();
            });
        }

        public void Stop(IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack(audioTrackId, (track) =>
            {
                track.Stop();
            });
        }

        /// <summary>
        /// Passes the time straight to the track's SeekTo, with no range check here.
        /// </summary>
        public void SeekTo(float time, IQAudioTrackId audioTrackId)
        {
            InvokeOnTrack<float>(audioTrackId, (track, t) =>
            {
                track.SeekTo(t);
            },time);
        }
        #endregion Transport Controls
    }
}
