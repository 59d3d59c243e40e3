namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Option to send or receive all or recent.
    /// </summary>
    public enum QSendReceiveOptions
    {
        /// <summary>
        /// No option has been chosen. Its value of 0 makes it the default for an uninitialised
        /// field.
        /// </summary>
        None = 0,
        /// <summary>
        /// Receives all messages on the network and returns them an array of bytes
        /// </summary>
        All = 1,
        /// <summary>
        /// Receives all messages on the network, buts retains only the last message in the array
        /// </summary>
        MostRecent = 2
    };
}
