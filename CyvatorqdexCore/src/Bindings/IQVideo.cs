using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// An interface to video content.
    /// </summary>
    public interface IQVideo : IQControl, IQDurationReached, IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Returns the source from which to load the video.
        /// </summary>
        string Source { get; }

        /// <summary>
        /// Raised when this video's source has changed.
        /// </summary>
        [QBindingEvent("SourceChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnSourceChanged;

        /// <summary>
        /// Executed when model's source has changed.
        /// </summary>
        /// <param name="source">the new source</param>
        [QBindingDelegate("SourceChanged")]
        void SourceChanged(string source);

        /// <summary>
        /// Returns the text to display if the video can't be played.
        /// </summary>
        string AlternateText { get; }

        /// <summary>
        /// Raised when this video's alternate text has changed.
        /// </summary>
        [QBindingEvent("AlternateTextChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnAlternateTextChanged;

        /// <summary>
        /// Executed when model's alternate text has changed.
        /// </summary>
        /// <param name="alternateText">the new alternate text</param>
        [QBindingDelegate("AlternateTextChanged")]
        void AlternateTextChanged(string alternateText);

        /// <summary>
        /// Returns the desired time to seek to in a video.
        /// </summary>
        double SeekTime { get; }

        /// <summary>
        /// Raised when the desired time to seek to in a video has changed.
        /// </summary>
        [QBindingEvent("SeekTimeChanged", QBindingDirection.ModelToView)]
        event QParameterlessHandler OnSeekTimeChanged;
        
        /// <summary>
        /// Executed when model's seek time changed.
        /// </summary>
        [QBindingDelegate("SeekTimeChanged")]
        void SeekTimeChanged();

        /// <summary>
        /// Returns the desired position in the video to seek to as a percentage.
        /// </summary>
        double SeekPercent { get; }

        /// <summary>
        /// Raised when the desired position in the video to seek to as a percentage has changed.
        /// </summary>
        [QBindingEvent("SeekPercentChanged", QBindingDirection.ModelToView)]
        event QParameterlessHandler OnSeekPercentChanged;

        /// <summary>
        /// Executed when the model's seek percent changes
        /// </summary>
        [QBindingDelegate("SeekPercentChanged")]
        void SeekPercentChanged();

        /// <summary>
        /// Returns the visibility of the video's controls.
        /// </summary>
        QVisibility ControlsVisibility { get; }

        /// <summary>
        /// Raised when the visibility of the video's controls has changed.
        /// </summary>
        [QBindingEvent("ControlsVisibilityChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<QVisibility> OnControlsVisibilityChanged;

        /// <summary>
        /// Executed when model's controls visibility has changed.
        /// </summary>
        [QBindingDelegate("ControlsVisibilityChanged")]
        void ControlsVisibilityChanged(QVisibility visibility);

        /// <summary>
        /// Returns if the video's controls have been enabled or not. If disabled, the control bar will still display, 
        /// but the user will not be able to seek through the video.
        /// </summary>
        bool ControlsEnabled { get; }

        /// <summary>
        /// Raised when the enabled state of the video's controls has changed.
        /// </summary>
        [QBindingEvent("ControlsEnabledChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<bool> OnControlsEnabledChanged;

        /// <summary>
        /// Executed when model's controls enabled state changes.
        /// </summary>
        [QBindingDelegate("ControlsEnabledChanged")]
        void ControlsEnabledChanged(bool enabled);

        /// <summary>
        /// Returns whether this video will loop on completion or not.
        /// </summary>
        bool Loop { get; }

        /// <summary>
        /// Raised when the value of this video's loop state has chnaged.
        /// </summary>
        [QBindingEvent("LoopChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<bool> OnLoopChanged;

        /// <summary>
        /// Executed when model's loop flag has changed.
        /// </summary>
        /// <param name="loop">the new loop flag</param>
        [QBindingDelegate("LoopChanged")]
        void LoopChanged(bool loop);
    }
}
