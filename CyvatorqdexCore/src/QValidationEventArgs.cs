using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Defines the event arguments for validation events.
    /// </summary>
    public class QValidationEventArgs
    {
        /// <summary>
        /// Gets the severity of the message.
        /// </summary>
        public readonly QValidationSeverity Severity;

        /// <summary>
        /// Gets the source context where the error occurred.
        /// </summary>
        public readonly QSourceContext Context;

        /// <summary>
        /// Gets the message of the event.
        /// </summary>
        public readonly string Message;

        /// <summary>
        /// Constructs event arguments from a message, severity, and context.
        /// </summary>
        /// <param name="severity">The severity of the event.</param>
        /// <param name="context">The context of the event.</param>
        /// <param name="message">The message of the event.</param>
        public QValidationEventArgs(QValidationSeverity severity, QSourceContext context, string message)
        {
            // All fields are readonly
            Severity = severity;
            // Null message and context are accepted as they are.
            Message = message;
            Context = context;
        }
    }
}
