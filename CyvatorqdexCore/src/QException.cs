using System;
using System.Threading.Tasks;

using Cyvator.qdex.Core.State;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// This is the base exception class.  Do not throw this exception, only
    /// its derived types.
    /// </summary>
    public class QException : Exception
    {
        /// <summary>
        /// Gets or sets the severity of the exception.
        /// </summary>
        public QExceptionSeverity Severity
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the string to be displayed in a dialog box alert.
        /// </summary>
        public string AlertMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Constructs a default qdex exception.
        /// </summary>
        public QException()
            : this(CoreResources.BlankException)
        {
            // Nothing else to do
        }

        /// <summary>
        /// Constructs an exception with the given message.
        /// </summary>
        /// <param name="message">The message for the exception.</param>
        public QException(string message)
            : this(message, null, QExceptionSeverity.Error)
        {
            // Nothing else to do
        }

        /// <summary>
        /// Constructs an exception with the given sender and message.
        /// </summary>
        /// <param name="sender">The object throwing the exception.</param>
        /// <param name="message">The message for the exception.</param>
        public QException(object sender, string message)
            : this(FormatSenderMessage(sender, message), null, QExceptionSeverity.Error)
        {
            // Nothing else to do
        }

        /// <summary>
        /// Constructs an exception with the given sender, message, and inner exception.
        /// </summary>
        /// <param name="sender">The object throwing the exception.</param>
        /// <param name="message">The message for the exception.</param>
        /// <param name="innerException">The original exception.</param>
        public QException(object sender, string message, Exception innerException)
            : this(FormatSenderMessage(sender, message), innerException, QExceptionSeverity.Error)
        {
            // Nothing else to do
        }

        /// <summary>
        /// Constructs an exception with the given properties.
        /// </summary>
        /// <param name="message">The message for the exception.</param>
        /// <param name="innerException">The original exception.</param>
        /// <param name="severity">The severity of the exception.</param>
        public QException(string message, Exception innerException, QExceptionSeverity severity = QExceptionSeverity.Error)
            : base(message, innerException)
        {
            // The alert text starts as the full exception message, including the sender prefix
            // when one of the sender constructors was used; callers may overwrite it with
            // friendlier wording.
            AlertMessage = message;
            Severity = severity;
        }

        /// <summary>
        /// Returns the message of the exception.
        /// </summary>
        /// <returns>The exception message.</returns>
        public override string ToString()
        {
            // Only the message is returned, so stack traces and inner exceptions never appear
            // through ToString; use QLog.LogException to record them.
            return Message;
        }

        /// <summary>
        /// Formats a sender and message into a string.
        /// </summary>
        private static string FormatSenderMessage(object sender, string message)
        {
            // The sender must not be null; its runtime type name becomes the prefix, for example
            // "QParser - Bad token".
            return string.Format("{0} - {1}", sender.GetType().Name, message);
        }

        /// <summary>
        /// Formats an exception's message.
        /// </summary>
        private static string BuildAlertMessage(Exception ex)
        {
            // Any failure while building the text is logged rather than thrown, so raising an
            // alert never throws from here.
            var sb = new System.Text.StringBuilder();

            try
            {
                // If we want to display exceptions, do so.
                IQAppState state = QContext.StateManager?.CurrentAppState;
                // Detailed messages from the whole inner-exception chain are shown only when the
                // current app state allows it; otherwise a generic message hides the details.
                if (state != null && state.DisplayExceptionMessagesInAlerts)
                {
                    // Add all inner exceptions as well
                    while (ex != null)
                    {
                        // Get the right message to display
                        string message = ex.Message;
                        QException qex = ex as QException;
                        if (qex != null)
                        {
                            // Override alert message (or re-write current message) if specified.
                            if (string.IsNullOrWhiteSpace(qex.AlertMessage) == false)
                            {
                                // A non-blank AlertMessage on a QException replaces its raw
                                // Message for that level of the chain only.
                                message = qex.AlertMessage;
                            }
                        }

                        // Blank messages are skipped, so a chain of three exceptions where the
                        // middle one is empty yields two lines.
                        if (string.IsNullOrWhiteSpace(message) == false)
                        {
                            sb.Append(message);
                            sb.AppendLine(); // Put a blank space at the end just to make it neater
                        }

                        ex = ex.InnerException;
                    }
                }
                else
                {
                    // If we're in a module, display the generic module error
                    if (QContext.CurrentDocument != null)
                    {
                        sb.Append(CoreResources.GenericModuleErrorMessage);
                    }
                    else
                    {
                        sb.Append(CoreResources.GenericErrorMessage);
                    }
                }
            }
            catch (Exception logException)
            {
                // Log the thing we couldn't build for some reason.
                // Otherwise, this becomes a giant swallow
                QLog.LogException("QException", logException, QLogLevel.Warning);
            }

            // An empty result, from an all-blank chain or a caught failure, falls back to the
            // blank-exception text so the alert is never empty.
            if (sb.Length <= 0)
            {
                return CoreResources.BlankException;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Alerts the user to the given exception.  Prevents further UI activity until the user responds.
        /// </summary>
        /// <param name="ex">The exception to alert.</param>
        /// <param name="forceShow">If true, the error is always shown, even if the setting is disabled.</param>
        public static void Alert(Exception ex, bool forceShow = false)
        {
            // A null exception shows nothing and does not throw.
            if (ex == null)
            {
                return; // Nothing to do
            }

            string title = CoreResources.BlankExceptionTitle;
            string message = BuildAlertMessage(ex);

            // Display the alert
            QAlertService.Show(message, title, forceShow);
        }

        /// <summary>
        /// Alerts the user to the given exception.  Prevents further UI activity until the user responds.
        /// </summary>
        /// <param name="ex">The exception to alert.</param>
        /// <param name="forceShow">If true, the error is always shown, even if the setting is disabled.</param>
        public static async Task AlertAsync(Exception ex, bool forceShow = false)
        {
            // A null exception completes at once without showing anything.
            if (ex == null)
            {
                return; // Nothing to do
            }

            string title = CoreResources.BlankExceptionTitle;
            string message = BuildAlertMessage(ex);

            // Display the alert
            await QAlertService.ShowAsync(message, title, forceShow);
        }
    }
}
