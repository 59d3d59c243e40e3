/*
 * Models video playback. Source, alternate text, state, seek position, controls and loop each sit
 * behind the base read and write locks. Each setter changes its field under the write lock,
 * releases the lock, and then raises its event through DoPropertyEvent when a handler is attached.
 * Start, Play, Stop and Pause only set State. The seek methods set either a time or a fraction,
 * and setting one clears the other to -1. Inbound calls for source, alternate text and state go
 * back through the same setters.
 */
using Cyvator.qdex.Core.Bindings;
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Models
{
    public class QModelVideo : QModelMedia, IQModelVideo, IQDeepClone<QModelVideo, IQModel>
    {
        public QModelVideo(IQModel parent, string uri = null) : base(parent, uri)
        {
            this.source = string.Empty;
            this.alternateText = string.Empty;
            Initialize();
        }

        public QModelVideo()
        {
            this.source = string.Empty;
            this.alternateText = string.Empty;
            Initialize();
        }

        public const QControlState Running = QControlState.Running;
        public const QControlState Stopped = QControlState.Stopped;
        public const QControlState Paused = QControlState.Paused;

        public string Source {
            get
            {
                AcquireReadLock();
                try
                {
                    return source;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                bool enqueueEvent = false;
                AcquireWriteLock();
                try
                {
                    // The comparison uses the incoming string, but the stored value is the result
                    // of GetAbsoluteUri. Assigning a relative path that resolves to a different
                    // string therefore counts as a change each time.
                    if (value != source)
                    {
                        source = GetAbsoluteUri(value);
                        enqueueEvent = true;
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
                // As in every setter here, the event goes out after the write lock is released and
                // only when a handler is attached.
                if (enqueueEvent)
                    if (OnSourceChanged != null)
                        DoPropertyEvent(SourceChangedAction, null, "Source");
            }
        }

        public string AlternateText {
            get
            {
                AcquireReadLock();
                try
                {
                    return alternateText;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                bool enqueueEvent = false;
                AcquireWriteLock();
                try
                {
                    if (value != alternateText)
                    {
                        alternateText = value;
                        enqueueEvent = true;
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
                if (enqueueEvent)
                    if (OnAlternateTextChanged != null)
                        DoPropertyEvent(AlternateTextChangedAction, null, "AlternateText");
            }
        }

        public QControlState State
        {
            get {
                AcquireReadLock();
                try
                {
                    return state;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                bool enqueueEvent = false;
                AcquireWriteLock();
                try
                {
                    if (value != state)
                    {
                        state = value;
                        enqueueEvent = true;
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
                if (enqueueEvent)
                    if (OnStateChanged != null)
                        DoPropertyEvent(StateChangedAction, null, "State");
            }
        }

        public double SeekTime {
            get
            {
                AcquireReadLock();
                try
                {
                    return seekTime;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                AcquireWriteLock();
                try
                {
                    // There is no equality check, so each assignment raises the event and seeking
                    // to the same time twice is reported twice; seekPercent is cleared to -1 so
                    // only one seek target is set.
                    seekTime = value;
                    seekPercent = -1;
                }
                finally
                {
                    ReleaseWriteLock();
                }
                if (OnSeekTimeChanged != null)
                    DoPropertyEvent(SeekTimeChangedAction, null, "SeekTime");
            }
        }

        public double SeekPercent {
            get
            {
                AcquireReadLock();
                try
                {
                    return seekPercent;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                AcquireWriteLock();
                try
                {
                    // The value is clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0; seekTime
                    // is cleared to -1.
                    seekPercent = Math.Min(1, Math.Max(0, value));
                    seekTime = -1;
                }
                finally
                {
                    ReleaseWriteLock();
                }
                if (OnSeekPercentChanged != null)
                    DoPropertyEvent(SeekPercentChangedAction, null, "SeekPercent");
            }
        }

        public QVisibility ControlsVisibility {
            get
            {
                AcquireReadLock();
                try
                {
                    return controlsVisibility;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                bool enqueueEvent = false;
                AcquireWriteLock();
                try
                {
                    if (value != controlsVisibility)
                    {
                        controlsVisibility = value;
                        enqueueEvent = true;
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
                if (enqueueEvent)
                    if (OnControlsVisibilityChanged != null)
                        DoPropertyEvent(ControlsVisibilityChangedAction, null, "ControlsVisibility");
            }
        }

        public bool ControlsEnabled {
            get
            {
                AcquireReadLock();
                try
                {
                    return controlsEnabled;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                bool enqueueEvent = false;
                AcquireWriteLock();
                try
                {
                    if (value != controlsEnabled)
                    {
                        controlsEnabled = value;
                        enqueueEvent = true;
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
                if (enqueueEvent)
                    if (OnControlsEnabledChanged != null)
                        DoPropertyEvent(ControlsEnabledChangedAction, null, "ControlsEnabled");
            }
        }

        public bool Loop {
            get
            {
                AcquireReadLock();
                try
                {
                    return loop;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                bool enqueueEvent = false;
                AcquireWriteLock();
                try
                {
                    if (value != loop)
                    {
                        loop = value;
                        enqueueEvent = true;
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
                if (enqueueEvent)
                    if (OnLoopChanged != null)
                        DoPropertyEvent(LoopChangedAction, null, "Loop");
            }
        }

        public event QValueChangedHandler<string> OnSourceChanged;
        public event QValueChangedHandler<string> OnAlternateTextChanged;
        public event QValueChangedHandler<QControlState> OnStateChanged;
        /// <summary>
        /// The seek events carry no value, so handlers read SeekTime or SeekPercent themselves.
        /// </summary>
        public event QParameterlessHandler OnSeekTimeChanged;
        public event QParameterlessHandler OnSeekPercentChanged;
        public event QValueChangedHandler<double> OnDurationReached;
        public event QValueChangedHandler<QVisibility> OnControlsVisibilityChanged;
        public event QValueChangedHandler<bool> OnControlsEnabledChanged;
        public event QValueChangedHandler<bool> OnLoopChanged;

        /// <summary>
        /// Routing through the setter means locking, the change check and the event apply exactly
        /// as for a direct assignment.
        /// </summary>
        public void SourceChanged(string source)
        {
            Source = source;
        }

        public void AlternateTextChanged(string alternateText)
        {
            AlternateText = alternateText;
        }

        public void StateChanged(QControlState state)
        {
            State = state;
        }

        public void SeekTimeChanged()
        {
            throw new NotImplementedException("The SeekTimeChanged handler in QModelVideo is not implemented and should not be called.");
        }

        public void SeekPercentChanged()
        {
            throw new NotImplementedException("The SeekPercentChanged handler in QModelVideo is not implemented and should not be called.");
        }

        /// <summary>
        /// Raises OnDurationReached through DoPropertyEvent, but only when a handler is attached.
        /// </summary>
        public void DurationReached(double time)
        {
            if (OnDurationReached != null)
                DoPropertyEvent(DurationReachedAction, null, "DurationReached");
        }

        public void ControlsVisibilityChanged(QVisibility visibility)
        {
            throw new NotImplementedException("The ControlsVisibilityChanged handler in QModelVideo is not implemented and should not be called.");
        }

        public void ControlsEnabledChanged(bool enabled)
        {
            throw new NotImplementedException("The ControlsEnabledChanged handler in QModelVideo is not implemented and should not be called.");
        }

        public void LoopChanged(bool loop)
        {
            throw new NotImplementedException("The LoopChanged handler in QModelVideo is not implemented and should not be called.");
        }

        /// <summary>
        /// The mapping entry is added before members are copied, and Dictionary.Add throws if this
        /// model is already in the mapping.
        /// </summary>
        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            QModelVideo model = new QModelVideo(parent);
            modelMapping.Add(this, model);
            model.DeepCloneMembers(modelMapping, this);
            return model;
        }

        /// <summary>
        /// Both seek fields start at -1, meaning no seek target is set. Controls start visible and
        /// enabled, and looping starts off.
        /// </summary>
        private void Initialize()
        {
            source = string.Empty;
            alternateText = string.Empty;
            seekTime = -1;
            seekPercent = -1;
            controlsVisibility = QVisibility.Visible;
            controlsEnabled = true;
            loop = false;
            // Each action reads its field when it runs, so handlers receive the value current at
            // dispatch rather than at construction.
            SourceChangedAction = () => { OnSourceChanged?.Invoke(source); };
            AlternateTextChangedAction = () => { OnAlternateTextChanged?.Invoke(alternateText); };
            StateChangedAction = () => { OnStateChanged?.Invoke(state); };
            SeekTimeChangedAction = () => { OnSeekTimeChanged?.Invoke(); };
            SeekPercentChangedAction = () => { OnSeekPercentChanged?.Invoke(); };
            DurationReachedAction = () => { OnDurationReached?.Invoke(0); };
            ControlsVisibilityChangedAction = () => { OnControlsVisibilityChanged?.Invoke(controlsVisibility); };
            ControlsEnabledChangedAction = () => { OnControlsEnabledChanged?.Invoke(controlsEnabled); };
            LoopChangedAction = () => { OnLoopChanged?.Invoke(loop); };
            // This goes through the State setter, but no handler can be attached during
            // construction, so only the field changes.
            State = Stopped;
        }

        /// <summary>
        /// Acts only from Stopped, so from Paused it does nothing, while Play sets Running from any
        /// state.
        /// </summary>
        public void Start()
        {
            if (State == Stopped)
                Play();
        }

        public void Play()
        {
            State = Running;
        }

        public void Stop()
        {
            State = Stopped;
        }

        public void Pause()
        {
            State = Paused;
        }

        public void SeekToTime(double seconds)
        {
            SeekTime = seconds;
        }

        public void SeekToPercent(double percent)
        {
            SeekPercent = percent;
        }

        /// <summary>
        /// The clone keeps the defaults from Initialize and then takes source, alternate text and
        /// state from the original; the seek fields, controls settings and loop stay at those
        /// defaults.
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelVideo original)
        {
            base.DeepCloneMembers(modelMapping, original);
            this.source = original.source;
            this.alternateText = original.alternateText;
            this.state = original.state;
        }

        private string source;
        private string alternateText;
        private QControlState state;
        private double seekTime;
        /// <summary>
        /// Holds a fraction in 0..1, or -1 when it is not set.
        /// </summary>
        private double seekPercent;
        private QVisibility controlsVisibility;
        private bool controlsEnabled;
        private bool loop;
        private Action SourceChangedAction;
        private Action AlternateTextChangedAction;
        private Action StateChangedAction;
        private Action SeekTimeChangedAction;
        private Action SeekPercentChangedAction;
        private Action DurationReachedAction;
        private Action ControlsVisibilityChangedAction;
        private Action ControlsEnabledChangedAction;
        private Action LoopChangedAction;
    }
}
