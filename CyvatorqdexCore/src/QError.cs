namespace Cyvator.qdex.Core
{
    /// <summary>
    /// The values are explicit codes and must stay fixed.
    /// </summary>
    public enum QError
    {
        WouldBlock = 34,
        StreamNotConnected = 557,
        NoDataInReceiveBuffer = 803,
        /// <summary>
        /// Negative, as the stream's receive calls return errors; the drivers return -StreamNotConnected for the
        /// same condition.
        /// </summary>
        ConnectionLost = -557,
        /// <summary>
        /// Negative, as the stream's receive calls return errors; fewer bytes are queued than one value needs, the
        /// condition the drivers report as -NoDataInReceiveBuffer.
        /// </summary>
        InsufficientData = -803
    }
}
