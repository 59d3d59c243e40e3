using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The backend stand-in, stubs/QdexServer, run for one test on a free loopback port with a data
    /// folder of its own; disposing it stops the server and removes the folder.
    /// </summary>
    internal sealed class QdexServerProcess : IDisposable
    {
        private const string ListeningPrefix = "listening on ";
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        private readonly Process process;

        private QdexServerProcess(Process process, string url, string dataDirectory)
        {
            this.process = process;
            Url = url;
            DataDirectory = dataDirectory;
        }

        /// <summary>
        /// The address the server listens on, ending in '/', e.g. "http://127.0.0.1:40123/".
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Where the server keeps the logs and analytics it receives.
        /// </summary>
        public string DataDirectory { get; private set; }

        /// <summary>
        /// The server's program, which the test project's build puts beside its own output; its
        /// modules folder is beside it.
        /// </summary>
        public static string ProgramPath
        {
            // Written into the test assembly by the project file.
            get { return typeof(QdexServerProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "QdexServerPath").Value; }
        }

        /// <summary>
        /// Starts the server that the test project's build put beside its own output, with more
        /// arguments if given (e.g. "--token-lifetime", "1"), and waits for its first line.
        /// </summary>
        public static QdexServerProcess Start(params string[] arguments)
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), "qdex-server-" + Guid.NewGuid().ToString("N"));

            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var argument in new[] { ProgramPath, "--port", "0", "--data", dataDirectory }.Concat(arguments))
            {
                startInfo.ArgumentList.Add(argument);
            }

            var process = Process.Start(startInfo);
            var firstLine = new TaskCompletionSource<string>();
            var errors = new StringBuilder();
            // Both streams are read to their end, so the server never blocks on a full pipe.
            process.OutputDataReceived += (sender, e) => firstLine.TrySetResult(e.Data);
            process.ErrorDataReceived += (sender, e) =>
            {
                lock (errors)
                {
                    errors.AppendLine(e.Data);
                }
            };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            var line = firstLine.Task.Wait(StartTimeout) ? firstLine.Task.Result : null;
            if (line == null || !line.StartsWith(ListeningPrefix, StringComparison.Ordinal))
            {
                Stop(process);
                lock (errors)
                {
                    throw new InvalidOperationException("QdexServer did not start: " + line + Environment.NewLine + errors);
                }
            }
            return new QdexServerProcess(process, line.Substring(ListeningPrefix.Length).Trim(), dataDirectory);
        }

        public void Dispose()
        {
            Stop(process);
            if (Directory.Exists(DataDirectory))
            {
                Directory.Delete(DataDirectory, true);
            }
        }

        private static void Stop(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit();
            }
            process.Dispose();
        }
    }
}
