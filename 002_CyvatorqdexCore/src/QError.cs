namespace Cyvator.qdex.Core
{
    /// <summary>
    /// The values are explicit codes and must stay fixed.
    /// </summary>
    public enum QError
    {
        WouldBlock = 34,
        StreamNotConnected = 557,
        NoDataInReceiveBuffer = 803
    }
}
