using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// A reference to a signal, identified by its <see cref="Port"/> and <see cref="Signal"/> index.
    /// <seealso cref="System.IEquatable{Cyvator.qdex.Core.Models.QSignalReference}" />
    /// </summary>
    public class QSignalReference : IEquatable<QSignalReference>
    {
        /// <summary>
        /// The port
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// The signal
        /// </summary>
        public readonly int Signal;
        /// <summary>
        /// The dimension
        /// </summary>
        public int Dimension;

        /// <summary>
        /// Initializes a new instance of the <see cref="QSignalReference"/> class.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="signal">The signal.</param>
        /// <param name="dimension">The dimension.</param>
        public QSignalReference(int port, int signal, int dimension = 0)
        {
            this.Port = port;
            this.Signal = signal;
            this.Dimension = dimension;
        }

        /// <inheritdoc />
        public bool Equals(QSignalReference other)
        {
            // Equality and hashing ignore Dimension, so resolving a dimension never changes a
            // reference's dictionary key.
            if (other == null)
            {
                return false;
            }

            if (this.Port == other.Port && this.Signal == other.Signal)
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public override bool Equals(Object obj)
        {
            var signalRef = obj as QSignalReference;

            if (signalRef == null)
            {
                return false;
            }

            if (this.Port == signalRef.Port && this.Signal == signalRef.Signal)
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash packs the port above bit 16 and adds the signal index. For example, port 1
            // and signal 2 give 65538. A signal of -1 can collide with port - 1 and signal 65535;
            // equality still tells them apart.
            return (this.Port << 16) + (this.Signal);
        }
    }
}
