/*
 * Buffer exceptions whose messages come from CoreResources, one subclass for overflow and one for
 * invalid capacity.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QBufferException : QException
    {
        /// <summary>
        /// Protected, so only subclasses construct it, each with its own resource message.
        /// </summary>
        protected QBufferException (string message) : base(message)
        {

        }
    }

    public class QBufferOverflowException : QBufferException
    {
        public QBufferOverflowException() : base(CoreResources.BufferOverflow)
        {

        }
    }

    public class QBufferInvalidCapacity : QBufferException
    {
        public QBufferInvalidCapacity() : base(CoreResources.BufferInvalidCapacity)
        {

        }
    }
}
