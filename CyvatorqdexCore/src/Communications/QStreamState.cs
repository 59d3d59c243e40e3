namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Describes the state of a stream.
    /// </summary>
    public enum QStreamState
    {
        /// <summary>
        /// The stream connection doesn't exist.
        /// </summary>
        NotConnected,

        /// <summary>
        /// In the process of connecting.
        /// </summary>
        Connecting,

        /// <summary>
        /// The connection is established.
        /// </summary>
        Connected,

        /// <summary>
        /// The stream is in the process of disconnecting.
        /// </summary>
        Closing
    }
}
