namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Represents a periodic controller that can be started and stopped.
    /// </summary>
    public interface IQControl
    {
        /// <summary>
        /// Returns the current state of the controller
        /// </summary>
        QControlState State { get; }

        /// <summary>
        /// Event raised when this controller has changed state.
        /// </summary>
        [QBindingEvent("StateChanged", QBindingDirection.TwoWay)]
        event QValueChangedHandler<QControlState> OnStateChanged;

        /// <summary>
        /// Executes when the state is changed.
        /// </summary>
        [QBindingDelegate("StateChanged")]
        void StateChanged(QControlState value);

        /// <summary>
        /// Starts the controller.
        /// </summary>
        void Start();

        /// <summary>
        /// Terminates the controller.
        /// </summary>
        void Stop();

        /// <summary>
        /// Pause the controller, for example by shutting off the clock.
        /// </summary>
        void Pause();

        /// <summary>
        /// Let the controller run, for example by restarting a clock.
        /// </summary>
        void Play();
    }
}
