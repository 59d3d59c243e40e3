/*
 * Bridges a video model to a native player that subclasses supply through Duration and
 * UpdateVideo. Most model notifications just set NeedsUpdate, and seek notifications also record
 * in seekState whether the latest seek was by time or by percent. UpdateNativeView then copies the
 * model state into the cached state and passes the source, alternate text and state to UpdateVideo
 * under the model's read lock. State changes made by the view and end-of-duration notices go out
 * through DoPropertyEvent, each with its own sender queue. Playback commands on the view throw, so
 * playback is driven through the model.
 */
using System;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Views
{
	//-----------------------------------------------------------------------
	public abstract class QViewVideoBase : QView, IQViewVideo
	{
		protected const string entityName = "Video";

		private IQVideo videoModel;
		
		protected const float DEFAULT_ASPECT_RATIO = 0.75f;

		private Action StateChangedAction;
		private Action DurationReachedAction;
		
		private QSenderQueue stateChangedQueue;
		private QSenderQueue durationReachedQueue;
		
		/// <summary>
		/// Cached playback state. It is compared against model notifications and the State setter
		/// to skip no-op changes, and it is overwritten from the model on each UpdateNativeView.
		/// </summary>
		protected QControlState state;
		/// <summary>
		/// Records which seek value the next update should honor. It is set once from the model in
		/// the constructor, then by whichever seek notification arrived last.
		/// </summary>
		protected QViewVideoBase.SeekingType seekState;
				
		//-----------------------------------------------------------------------
		public QViewVideoBase(Cyvator.qdex.Core.Bindings.IQVideo model)
			:base(model)
		{
			stateChangedQueue = new QSenderQueue (3);
			durationReachedQueue = new QSenderQueue(2);

			OnSourceChanged = null;
			OnAlternateTextChanged = null;

			videoModel = model;
			// The action reads the state field when it runs rather than capturing a value here.
			StateChangedAction = () => 
				{
					if (OnStateChanged != null) 
						OnStateChanged(state);
				};

			DurationReachedAction = () => 
			{
				if (OnDurationReached != null)
					OnDurationReached(Duration);
			};

			if (model != null)
			{
				state = model.State;
				// Seek time takes precedence over percent, and a negative value counts as unset.
				// For example, SeekTime -1 with SeekPercent 0.5 gives ByPercent, and both negative
				// gives None. Without a model, state and seekState keep their default values.
				if (model.SeekTime >= 0.0)
				{
					seekState = SeekingType.ByTime;
				}
				else if (model.SeekPercent >= 0.0)
				{
					seekState = SeekingType.ByPercent;
				}
				else
				{
					seekState = SeekingType.None;
				}
			}		
		}
		
		protected enum SeekingType
		{
			None,
			ByTime,
			ByPercent
		}



		//-----------------------------------------------------------------------
		protected abstract double Duration { get; }

		/// <summary>
		/// Subclasses apply the source, alternate text and state to the native player;
		/// UpdateNativeView calls this only while it holds the model's read lock.
		/// </summary>
		protected abstract void UpdateVideo(string source, string alternateText, QControlState videoState);
		
		



		//-----------------------------------------------------------------------
		protected void DoDurationReached()
		{
			// Subclasses call this to signal the end of the duration; it raises OnDurationReached
			// with the current Duration through durationReachedQueue.
			DoPropertyEvent(DurationReachedAction, durationReachedQueue, "DoDurationReached");
		}
		
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<string> OnSourceChanged;
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<string> OnAlternateTextChanged;
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<QControlState> OnStateChanged;
		//-----------------------------------------------------------------------
		public event QParameterlessHandler OnSeekTimeChanged;
		//-----------------------------------------------------------------------
		public event QParameterlessHandler OnSeekPercentChanged;		
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<double> OnDurationReached;
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<QVisibility> OnControlsVisibilityChanged;
		public event QValueChangedHandler<bool> OnControlsEnabledChanged;
		
		public event QValueChangedHandler<bool> OnLoopChanged;
		
		//-----------------------------------------------------------------------
		public void SeekTimeChanged()
		{

			// The latest seek request wins: a time seek replaces any earlier percent seek before
			// the refresh, and SeekPercentChanged does the reverse.
			seekState = SeekingType.ByTime;
			NeedsUpdate = true;
		}

		public void SeekPercentChanged()
		{

			seekState = SeekingType.ByPercent;
			NeedsUpdate = true;
		}

		public void DurationReached(double time)
		{
			throw new NotImplementedException("The DurationReached handler in QViewVideoBase is not implemented and should not be called.");
		}

		/// <summary>
		/// Loop changes do not schedule an update; GetLoop supplies the value when subclasses ask
		/// for it.
		/// </summary>
		public void LoopChanged(bool loop)
		{
			//Nothing to do
		}

		//-----------------------------------------------------------------------
		public double SeekTime
		{
			get => throw new NotImplementedException();
		}

		//-----------------------------------------------------------------------
		public double SeekPercent
		{
			get => throw new NotImplementedException();
		}
			
		//-----------------------------------------------------------------------
		public void SourceChanged(string source)
		{
			// Source, alternate text, and control visibility or enabled changes all schedule a
			// full UpdateNativeView without comparing values.
			NeedsUpdate = true;
		}
		
		//-----------------------------------------------------------------------
		public void AlternateTextChanged(string alternateText)
		{
			NeedsUpdate = true;
		}

		//-----------------------------------------------------------------------
		public void StateChanged(QControlState state)
		{
			// A state the view has already cached, such as one it set itself through State, does
			// not trigger another refresh.
			if (state != this.state)
				NeedsUpdate = true;
		}
		
		
		//-----------------------------------------------------------------------
		public void ControlsVisibilityChanged(QVisibility visibility)
		{
			NeedsUpdate = true;
		}
		
		//-----------------------------------------------------------------------
		public void ControlsEnabledChanged(bool enabled)
		{
			NeedsUpdate = true;
		}

		//-----------------------------------------------------------------------
		public string Source
		{
			get => throw new NotImplementedException("The Source property is not supported on the video view.");
		}
		
		//-----------------------------------------------------------------------
		public string AlternateText
		{
			get => throw new NotImplementedException("The AlternateText property is not supported on the video view.");
		}
		
		//-----------------------------------------------------------------------
		public QControlState State
		{
			get { return state; }
			set
			{
				// Assigning an unchanged state does nothing. The field is updated before the event
				// so that StateChangedAction reports the new value.
				if (state != value)
				{
					state = value;
					DoPropertyEvent(StateChangedAction, stateChangedQueue, "State");
				}
			}
		}

		//-----------------------------------------------------------------------
		public QVisibility ControlsVisibility
		{
			get => throw new NotImplementedException("The ControlsVisibility property is not supported on the video view.");
		}
		
		//-----------------------------------------------------------------------
		public bool ControlsEnabled
		{
			get => throw new NotImplementedException("The ControlsEnabled property is not supported on the video view.");
		}

		public bool Loop
		{
			get => throw new NotImplementedException("The Loop property is not supported on the video view.");
		}
		
		//-----------------------------------------------------------------------
		protected string GetSource()
		{
			// The getters below fall back to neutral values when no model is bound: empty source
			// and alternate text, seek values of 0, visible and enabled controls, and no looping.
			if (videoModel != null)
				return videoModel.Source;
			return string.Empty;
		}
		
		//-----------------------------------------------------------------------
		protected string GetAlternateText()
		{
			if (videoModel != null)
				return videoModel.AlternateText;
			return string.Empty;
		}
		
		//-----------------------------------------------------------------------
		protected double GetSeekTime()
		{
			if (videoModel != null)
				return videoModel.SeekTime;
			return 0;
		}
		
		//-----------------------------------------------------------------------
		protected double GetSeekPercent()
		{
			if (videoModel != null)
				return videoModel.SeekPercent;
			return 0;
		}

		//-----------------------------------------------------------------------
		protected QVisibility GetControlsVisibility()
		{
			if (videoModel != null)
				return videoModel.ControlsVisibility;
			return QVisibility.Visible;
		}
		
		//-----------------------------------------------------------------------
		protected bool GetControlsEnabled()
		{
			return videoModel == null || videoModel.ControlsEnabled;
		}

		protected bool GetLoop()
		{
			return videoModel != null && videoModel.Loop;
		}
		
		//-----------------------------------------------------------------------
		public override void UpdateNativeView()
		{
			if (videoModel != null)
			{
				videoModel.AcquireReadLock();
				try 
				{
					// The cached state is refreshed from the model first, so later StateChanged
					// calls compare against what the player was last given.
					this.state = videoModel.State;
					UpdateVideo(videoModel.Source, videoModel.AlternateText, videoModel.State);
				}
				finally
				{
					videoModel.ReleaseReadLock();
				}
			}
		}
		
		//-----------------------------------------------------------------------
		public void Start()
		{
			// Playback commands are refused here; callers use the matching model methods instead.
			throw new QException("The Start method is not implemented. Use the model's Start method instead.");
		}
		
		//-----------------------------------------------------------------------
		public void Stop()
		{
			throw new QException("The Stop method is not implemented. Use the model's Stop method instead.");
		}

		//-----------------------------------------------------------------------
		public void Pause()
		{
			throw new QException("The Pause method is not implemented. Use the model's Pause method instead.");
		}
		
		//-----------------------------------------------------------------------
		public void Play()
		{
			throw new QException("The Play method is not implemented. Use the model's Play method instead.");
		}
		
		//-----------------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Each queue is disposed once and set to null, so a second Dispose call skips it.
				if (stateChangedQueue != null)
				{
					stateChangedQueue.Dispose();
					stateChangedQueue = null;
				}
				
				if (durationReachedQueue != null)
				{
					durationReachedQueue.Dispose();
					durationReachedQueue = null;
				}

			}
			
			base.Dispose(disposing);
		}
		
	}
}
