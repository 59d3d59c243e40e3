namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Lifecycle states of an IQControl. Stopping is a transitional state, so code that waits for a
    /// full stop should check for Stopped and not merely "not Running".
    /// </summary>
    public enum QControlState
    {
        /// <summary>
        /// Controller is stopped.
        /// </summary>
        Stopped,

        /// <summary>
        /// Controller is in the process of stopping.
        /// </summary>
        Stopping,

        /// <summary>
        /// Controller is running
        /// </summary>
        Running,

        /// <summary>
        /// Controller is Started but time is not passing.
        /// </summary>
        /// <remarks>
        /// \since 1.3
        /// </remarks>
        Paused,

        /// <summary>
        /// Controller is being set up before it runs; streams and clients that it feeds are closed meanwhile.
        /// </summary>
        Initializing
    }
}
