using Cyvator.qdex.Core.Models;
using System;

namespace Cyvator.qdex.Core.Data
{
    /// <summary>
    /// Describes events emitted by a <see cref="QDataBufferBase{T}"/>.
    /// </summary>
    public struct QDataBufferEventArgs
    {
        /// <summary>
        /// Type of the event.
        /// </summary>
        public QDataBufferEventType EventType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferEventArgs"/> struct.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        public QDataBufferEventArgs(QDataBufferEventType eventType = QDataBufferEventType.Modified) 
        {
            // Modified is the default event type when none is given.
            EventType = eventType;
        }
    }
}
