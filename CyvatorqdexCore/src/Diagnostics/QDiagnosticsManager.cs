/*
 * Keeps a per-session log file and uploads log files to a logging endpoint. A lazily created
 * singleton picks a new session GUID and names the session's log after it in the temporary
 * directory. At construction it starts a background pass that uploads every existing file named in
 * a pending-logs text file. HandleUnhandledException adds the current log to that list, so a later
 * session's startup pass sends it if this session doesn't. A successful upload removes the file's
 * entry from the list and deletes the file, while a failed one keeps both for the next attempt.
 */
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Services;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Unity;

namespace Cyvator.qdex.Core.Diagnostics
{
  internal class QDiagnosticsManager : IQDiagnosticsManager
  {
    public static QDiagnosticsManager Instance => instance.Value;

    public Guid SessionID => sessionID;

    private static readonly string UPLOAD_LOG_RESTFUL_WEB_API = "api/v2/logs";

    private static readonly string LOG_FILE_EXTENSION = ".log";

    private static readonly string PENDING_LOGS_FILENAME = "pending_logs.txt";

    /// <summary>
    /// Lazy defers construction, and the container resolves it performs, until Instance is first
    /// read, and runs the constructor once.
    /// </summary>
    private static readonly Lazy<QDiagnosticsManager> instance = new Lazy<QDiagnosticsManager>(() =>
    {
      return new QDiagnosticsManager();
    });

    private string currentLogFilePath;

    private string pendingLogsFilePath;

    private Guid sessionID;

    private IQFile file;

    private IQFileUploadClient fileUploadClient;

    private bool deviceInfoAppended;

    /// <summary>
    /// Static and shared by LogToFile and DeleteLogFile, so an append and a delete of log files
    /// never run at the same time.
    /// </summary>
    private static readonly object fileLock = new object();

    private QDiagnosticsManager()
    {
      file = QContext.Container.Resolve<IQFile>();
      fileUploadClient = QContext.Container.Resolve<IQFileUploadClient>();

      sessionID = Guid.NewGuid();
      currentLogFilePath = GetFullLogFilePath(GetCurrentLogFileName());
      pendingLogsFilePath = GetFullLogFilePath(PENDING_LOGS_FILENAME);

      var console = QContext.Container.Resolve<IQConsole>();
      console.WriteLine($"Writing to log file \"{currentLogFilePath}\".");

      deviceInfoAppended = false;

      // The pending upload runs in the background so construction doesn't wait on the network. If
      // it faults, the exception goes to LogUploadException instead of staying unobserved.
      Task.Run(async () => await UploadPendingLogs()).ContinueWith(t => LogUploadException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }

    private void LogUploadException(AggregateException ex)
    {
      // Any exception from QLog.Write is swallowed so the fault continuation itself does not
      // throw.
      try
      {
        QLog.Write(this, ex.ToString(), QLogLevel.Error);
      }
      catch (Exception)
      {
      }
    }

    private void RemoveLogFileEntry(string pendingLog)
    {
      if (!file.Exists(pendingLogsFilePath))
        return;
      // Rewrites the list without every line equal to pendingLog, so duplicate entries for one
      // file are all removed.
      var currentPendingLogs = file.ReadLines(pendingLogsFilePath).Where(l => l != pendingLog).ToList();
      file.WriteAllLines(pendingLogsFilePath, currentPendingLogs);
    }

    private void DeleteLogFile(string logFile)
    {
      lock (fileLock)
      {
        file.Delete(logFile);
      }
    }

    private async Task UploadPendingLogs()
    {
      if (file.Exists(pendingLogsFilePath))
      {
        var pendingLogs = file.ReadAllLines(pendingLogsFilePath);

        // pendingLogs is read in full before the loop, so RemoveLogFileEntry rewriting the list
        // file doesn't affect the iteration.
        foreach (var pendingLog in pendingLogs)
        {
          string logFile = GetFullLogFilePath(pendingLog);

          if (file.Exists(logFile))
          {
            var result = await fileUploadClient.UploadFileAsync(Path.Combine(QHttpEndpoints.LogsUrl, UPLOAD_LOG_RESTFUL_WEB_API), logFile, false);
            if (result.Success)
            {
              QLog.Write(this, $"Successfully uploaded pending log file \"{pendingLog}\". Removing the file from the list of pending log files \"{PENDING_LOGS_FILENAME}\".", QLogLevel.Information);

              RemoveLogFileEntry(pendingLog);

              DeleteLogFile(logFile);
            }
            else
            {
              QLog.Write(this, $"Failed to upload pending log file \"{pendingLog}\". Reason: {result.Error.Message}.", QLogLevel.Information);
            }
          }
          else
          {
            // A listed file that no longer exists is dropped from the list so it isn't looked for
            // again.
            RemoveLogFileEntry(pendingLog);
          }
        }
      }
    }

    private string GetCurrentLogFileName()
    {
      // The upper-case session GUID plus ".log". HandleUnhandledException writes this same name to
      // the pending list, and the upload paths remove it.
      return $"{sessionID.ToString().ToUpper()}{LOG_FILE_EXTENSION}";
    }

    private string GetFullLogFilePath(string logFileName)
    {
      return Path.Combine(QContext.FileManager.TemporaryDirectory, logFileName);
    }

    public void LogToFile(string entry)
    {
      lock (fileLock)
      {
        // Each line is a bracketed UTC timestamp, a space, the entry and a newline.
        file.AppendAllText(currentLogFilePath, $"{DateTime.UtcNow.ToString("[yyyy-MM-dd HH:mm:ss]")} {entry}{Environment.NewLine}");
      }
    }

    public async Task UploadCurrentLogFileAsync()
    {
      if (file.Exists(currentLogFilePath))
      {
        var result = await fileUploadClient.UploadFileAsync(Path.Combine(QHttpEndpoints.LogsUrl, UPLOAD_LOG_RESTFUL_WEB_API), currentLogFilePath, false);
        if (result.Success)
        {
          QLog.Write(this, $"Successfully uploaded current log file \"{currentLogFilePath}\".", QLogLevel.Information);

          string currentLogFileName = GetCurrentLogFileName();
          // Removes the entry in case HandleUnhandledException already listed this session's log.
          RemoveLogFileEntry(currentLogFileName);
          DeleteLogFile(currentLogFilePath);
        }
        else
        {
          QLog.Write(this, $"Failed to upload current log file \"{currentLogFilePath}\". Reason: {result.Error.Message}.", QLogLevel.Information);
        }
      }
    }

    public void UploadCurrentLogFile()
    {
      if (file.Exists(currentLogFilePath))
      {
        // Verify network availability.
        if (QContext.Device == null || !QContext.Device.IsNetworkAvailable)
          return;

        string uploadUrl = Path.Combine(QHttpEndpoints.LogsUrl, UPLOAD_LOG_RESTFUL_WEB_API);

        string currentLogFileName = GetCurrentLogFileName();
        byte[] fileContent = System.IO.File.ReadAllBytes(currentLogFilePath);

        using (var multiPartContent = new MultipartFormDataContent())
        {
          using (var fileContentPart = new ByteArrayContent(fileContent))
          {
            multiPartContent.Add(fileContentPart, "attachment", currentLogFileName);

            using (var httpClient = new HttpClient())
            {
              // Wait maximum 3 seconds.
              var responseMessage = httpClient.PostAsync(uploadUrl, multiPartContent);
              // Waits at most 3000 ms for the post. On a timeout, or any status other than 201
              // Created, the file and its pending entry stay in place. Earlier, the method
              // returned without uploading if no device is known or the network is unavailable.
              if (responseMessage.Wait(3000) && responseMessage.Result.StatusCode == HttpStatusCode.Created)
              {
                RemoveLogFileEntry(currentLogFileName);
                DeleteLogFile(currentLogFilePath);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Only records the current log's name in the pending list. The upload itself happens in a
    /// later constructor's pending pass or an explicit upload call.
    /// </summary>
    public void HandleUnhandledException()
    {
      // Append log file to pending log file list.
      file.AppendAllLines(pendingLogsFilePath, new string[] { GetCurrentLogFileName() });
    }
  }
}
