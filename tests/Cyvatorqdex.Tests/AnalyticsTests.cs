/*
 * Runs the analytics manager and the diagnostics manager of a started test app against a locally
 * run qdex server process, then checks what that server stored in its data directory. The
 * analytics test switches the usage-data setting between two enqueues, flushes the queue to JSON
 * files and polls the upload until the folder is empty. The log tests create fresh diagnostics
 * managers through reflection to act out the app's next start. All of them share the static
 * QContext set up by QTestApp, and xUnit runs the tests of the Platform collection one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Diagnostics;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The analytics and log upload jobs through the app's managers, against the backend stand-in.
    /// </summary>
    [Collection("Platform")]
    public class AnalyticsTests
    {
        [Fact]
        public async Task QueuedEventsAreUploadedOnlyWhileUsageDataIsSent()
        {
            using (var server = QdexServerProcess.Start())
            {
                QTestApp.Start(server);
                var analytics = QContext.AnalyticsManager;
                // Usage data is off for the first event, so WHILE_OFF must never reach the server;
                // the last asserts check both sides.
                SendUsageData(false);
                analytics.Enqueue(new QClientAnalyticsEvent("Library", "WHILE_OFF"));
                SendUsageData(true);
                analytics.Enqueue(new QClientAnalyticsEvent("Library", "WHILE_ON"));

                // Writes the queued events to JSON files in the analytics folder, and the next
                // assert shows the event enqueued while usage data was on is among them.
                analytics.FlushAnalyticsToFile();
                Assert.Contains(Directory.GetFiles(analytics.FullAnalyticsFolderPath, "*.json"), f => File.ReadAllText(f).Contains("WHILE_ON"));
                // The upload is retried every 100 ms until no JSON file remains, so a successful
                // upload must delete the files it sent.
                await WaitFor(async () =>
                {
                    await analytics.UploadPendingAnalytics();
                    return !Directory.GetFiles(analytics.FullAnalyticsFolderPath, "*.json").Any();
                });

                // analytics.jsonl in the server's data directory holds everything the server
                // received.
                var received = File.ReadAllText(Path.Combine(server.DataDirectory, "analytics.jsonl"));
                Assert.Contains("\"WHILE_ON\"", received);
                Assert.DoesNotContain("WHILE_OFF", received);
            }
        }

        [Fact]
        public async Task TheLogOfACrashedSessionIsUploadedAtTheNextStart()
        {
            QTestApp.StartWithoutServer();
            QHttpEndpoints.LogsUrl = QHttpEndpoints.RepoUrl;
            var session = QContext.DiagnosticsManager;
            QLog.Write(this, "the session before the crash", QLogLevel.Error);
            // What the app's crash handlers do first; their upload then finds no server.
            session.HandleUnhandledException();

            using (var server = QdexServerProcess.Start())
            {
                QHttpEndpoints.LogsUrl = server.Url;
                // The next start makes its diagnostics manager, which uploads the pending logs.
                Activator.CreateInstance(session.GetType(), true);
                // The server stores an uploaded log under a session ID in upper case plus .log,
                // and the ID here is the crashed session's, so the new manager must send the
                // earlier session's log, not its own.
                var uploaded = Path.Combine(server.DataDirectory, "logs", session.SessionID.ToString().ToUpperInvariant() + ".log");
                await WaitFor(() => Task.FromResult(File.Exists(uploaded)));
                Assert.Contains("the session before the crash", File.ReadAllText(uploaded));
            }
        }

        [Fact]
        public async Task TheCurrentLogOfASessionWithoutACrashIsUploadedAndDeleted()
        {
            using (var server = QdexServerProcess.Start())
            {
                QTestApp.Start(server);
                QHttpEndpoints.LogsUrl = server.Url;
                // No crash in this session: the app never wrote a pending list.
                File.Delete(Path.Combine(QContext.FileManager.TemporaryDirectory, "pending_logs.txt"));
                // Created through reflection, with a non-public constructor allowed, as a fresh
                // manager that has no pending list to work through.
                var session = (IQDiagnosticsManager)Activator.CreateInstance(QContext.DiagnosticsManager.GetType(), true);
                session.LogToFile("the session without a crash");
                var name = session.SessionID.ToString().ToUpperInvariant() + ".log";

                await session.UploadCurrentLogFileAsync();

                Assert.Contains("the session without a crash", File.ReadAllText(Path.Combine(server.DataDirectory, "logs", name)));
                // A successful upload also removes the local copy from the temporary directory.
                Assert.False(File.Exists(Path.Combine(QContext.FileManager.TemporaryDirectory, name)));
            }
        }

        /// <summary>
        /// As the switch on the account options screen saves it.
        /// </summary>
        private static void SendUsageData(bool send)
        {
            // Changes the current app state object and saves it back through the state manager.
            var appState = QContext.StateManager.CurrentAppState;
            appState.SendAnonymousUsageData = send;
            QContext.StateManager.SaveAppState(appState);
        }

        /// <summary>
        /// Waits until the condition holds, 10 s at most.
        /// </summary>
        internal static async Task WaitFor(Func<Task<bool>> condition)
        {
            // The condition is checked first, so one that already holds returns at once; each
            // failed check waits 100 ms, and a failed check after 10 s fails the test with "timed
            // out".
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                await Task.Delay(100);
            }
        }
    }
}
