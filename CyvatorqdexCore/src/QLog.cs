using System;
using System.Diagnostics;
using System.Text;

using Cyvator.qdex.Core.Diagnostics;

using Unity;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Provides access for logging information or debug messages.
    /// </summary>
    public static class QLog
    {
        /// <summary>
        /// Gets or sets a value indicating whether messages should
        /// be written to the console.
        /// </summary>
        public static bool LogToConsole { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to log information to disk.
        /// </summary>
        public static bool LogToFile { get; set; }

        /// <summary>
        /// Gets or sets the console to use.
        /// </summary>
        public static IQConsole Console
        {
            get
            {
                // The console is resolved from the container on first use, unless a setter
                // replaced it earlier.
                return console.Value;
            }

            set
            {
                // The setter wraps the value in a new Lazy so the getter keeps one code path.
                console = new Lazy<IQConsole>(() =>
                {
                    return value;
                });
            }
        }

        #region Internal Fields

        /// <summary>
        /// The console used to display messages.
        /// </summary>
        private static Lazy<IQConsole> console;

        /// <summary>
        /// Manager used to log to the file.
        /// </summary>
        private static Lazy<IQDiagnosticsManager> diagnosticsManager;

        #endregion

        #region Private Constants

        /// <summary>
        /// The sender name to use.
        /// </summary>
        private const string sender = "QLog";

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes global settings.
        /// </summary>
        static QLog()
        {
            // Lazy load the console
            console = new Lazy<IQConsole>(() =>
            {
                // Resolution waits until first logging so the container can be configured after
                // this type initializes.
                return QContext.Container.Resolve<IQConsole>();
            });

            // Default logging properties
            LogToConsole = false;
            // By default only file logging is on; console output must be turned on.
            LogToFile = true;

            // Inner logger
            diagnosticsManager = new Lazy<IQDiagnosticsManager>(() =>
            {
                return QContext.Container.Resolve<IQDiagnosticsManager>();
            });
        }
        #endregion

        #region Debug

        /// <summary>
        /// Writes the debug messages to the console.
        /// </summary>
        /// <param name="sender">The sender instance.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="level">The logging level.</param>
        [Conditional("DEBUG")]
        public static void Debug(object sender, string message, QLogLevel level = QLogLevel.Debug)
        {
            // Calls to this method are removed unless DEBUG is defined, so its arguments are not
            // evaluated in other builds.
            Write(sender.GetType().Name, message, level);
        }

        /// <summary>
        /// Writes the debug message to the console.
        /// </summary>
        /// <param name="sender">The sender name.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="level">The logging level.</param>
        [Conditional("DEBUG")]
        public static void Debug(string sender, string message, QLogLevel level = QLogLevel.Debug)
        {
            // Debug-level messages are dropped in Write even in DEBUG builds, unless a different
            // level is passed.
            Write(sender, message, level);
        }
        #endregion

        #region Output

        /// <summary>
        /// Writes the given message to the console.
        /// </summary>
        public static void Write(object sender, string message, QLogLevel level = QLogLevel.Information)
        {
            Write(sender.GetType().Name, message, level);
        }

        /// <summary>
        /// Writes the given message to the console.
        /// </summary>
        public static void Write(string sender, string message, QLogLevel level = QLogLevel.Information)
        {
            // The Debug level is never written; it serves only as a level for calls to ignore.
            if (level == QLogLevel.Debug)
            {
                return;
            }

            if (level != QLogLevel.Off)
            {
                // Line format example: "(Warning) QException - message".
                var final = $"({level}) {sender} - {message}";

                if (LogToConsole == true && Console != null)
                {
                    Console.WriteLine(final);
                }

                if (LogToFile == true)
                {
                    // File logging failures, including a failed container resolution, are
                    // swallowed so logging never throws.
                    try
                    {
                        diagnosticsManager.Value.LogToFile(final);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="sender">The sender name.</param>
        /// <param name="exception">The exception instance.</param>
        /// <param name="level">The logging level.</param>
        public static void LogException(string sender, Exception exception, QLogLevel level = QLogLevel.Error)
        {
            // A null sender or exception is ignored rather than logged.
            if (sender == null || exception == null)
            {
                return;
            }

            Write(sender, FormatExceptionMessage(exception), level);
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="sender">The sender instance.</param>
        /// <param name="exception">The exception instance.</param>
        /// <param name="level">The logging level.</param>
        public static void LogException(object sender, Exception exception, QLogLevel level = QLogLevel.Error)
        {
            if (sender == null || exception == null)
            {
                return;
            }

            Write(sender.GetType().Name, FormatExceptionMessage(exception), level);
        }

        /// <summary>
        /// Formats an exception message.
        /// </summary>
        private static string FormatExceptionMessage(Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            // Get the message
            var sb = new StringBuilder();
            var inner = exception;
            while (inner != null)
            {
                if (string.IsNullOrEmpty(inner.Message) == false)
                {
                    sb.AppendLine(inner.Message);
                }

                inner = inner.InnerException;
            }

            // Only the outer exception's stack trace is added after the chain of messages.
            sb.Append(exception.StackTrace);
            return sb.ToString();
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="sender">The sender name.</param>
        /// <param name="exception">The exception instance.</param>
        /// <param name="level">The logging level.</param>
        public static void DebugException(string sender, Exception exception, QLogLevel level = QLogLevel.Error)
        {
            LogException(sender, exception, level);
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="sender">The sender instance.</param>
        /// <param name="exception">The exception instance.</param>
        /// <param name="level">The logging level.</param>
        public static void DebugException(object sender, Exception exception, QLogLevel level = QLogLevel.Error)
        {
            // A null sender throws here, unlike LogException, which ignores a null sender.
            DebugException(sender.GetType().Name, exception, level);
        }
        #endregion
    }
}
