using Newtonsoft.Json;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Data
{
    /// <summary>
    /// An enum describing the different types of events possible
    /// </summary>
    public enum QDataBufferEventType
    {
        /// <summary>
        /// Sent in QDataBufferEventArgs when items are added or changed.
        /// </summary>
        Modified = 0,
        /// <summary>
        /// Sent when the buffer is emptied, so consumers can drop any copies they hold.
        /// </summary>
        Cleared = 1
    }
}
