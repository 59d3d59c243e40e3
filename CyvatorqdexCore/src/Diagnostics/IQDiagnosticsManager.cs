using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Diagnostics
{
    /// <summary>
    /// Manages the per-session diagnostic log and its upload. The upload is blocking, the async
    /// variant runs in its own task, and the unhandled-exception path also blocks.
    /// </summary>
    public interface IQDiagnosticsManager
    {
        /// <summary>
        /// Gets the SessionID. A new Session ID is created each time the app starts for the first time and continues
        /// until the app is killed.
        /// </summary>
        Guid SessionID { get; }

        /// <summary>
        /// Logs the given entry to a the current log file.
        /// </summary>
        /// <param name="entry">String</param>
        void LogToFile(string entry);

        /// <summary>
        /// Packages a .zip file containing the current intermediate log file and any additional meta data used by the API and sends the
        /// file off. This method uses the AppCenter API to upload log files, which requires an internet connection. If this connection is unavailable,
        /// the library will retry a certain number of times before giving up.
        ///
        /// When an upload completes successfully, the log file used is deleted, but not the entire session. A session ID will
        /// still be used for all intermediate logs until the app is closed and closure is handled.
        ///
        /// When an upload fails, the log file remains on the device, and will be reused when trying again. All subsequent
        /// logs will be appended to this file.
        ///
        /// Intermediate log files cannot be over a certain size, defined by InterMediateLogFileMaxSizeBytes. If they are,
        /// this method will immediately trigger and upload attempt.
        ///
        /// This method is safe to call from any thread.
        /// </summary>
        void UploadCurrentLogFile();

        /// <summary>
        /// Same as <see cref="UploadCurrentLogFile"/>, except runs in its own task.
        /// </summary>
        /// <returns>The task.</returns>
        Task UploadCurrentLogFileAsync();

        /// <summary>
        /// Used by the library to respond to unhandled exceptions. This method attempts to handle the exception and uploads
        /// the file immediately, blocking the thread until complete.
        /// </summary>
        void HandleUnhandledException();
    }
}
