namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Tells a model that a view has reached a point in time, carried as a double, such as the end
    /// of a video's duration.
    /// </summary>
    public interface IQDurationReached
    {
        /// <summary>
        /// Raised when the model wants to notify the view a duration has been reached.
        /// </summary>
        [QBindingEvent("DurationReached", QBindingDirection.ViewToModel)]
        event QValueChangedHandler<double> OnDurationReached;

        /// <summary>
        /// Executed when the view's duration has been reached.
        /// </summary>
        /// <param name="time">The view's time</param>
        [QBindingDelegate("DurationReached")]
        void DurationReached(double time);
    }
}
