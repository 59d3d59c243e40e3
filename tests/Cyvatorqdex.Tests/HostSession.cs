using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Host;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Play.Droid;
using HostProgram = Cyvator.qdex.Stubs.AndroidHost.Program;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The app run as a user runs it: stubs/QdexServer on a free port, and the phone's program
    /// (stubs/AndroidHost's Program.Run) in this process on a thread of its own, pointed at the server,
    /// with a data folder of the session's own. Send types one line of input and gives what the host
    /// printed for it: any message, then the screen. Disposing it ends the input, closes what is left
    /// of the app's activities and stops the server. Use it in [Collection("Platform")].
    /// </summary>
    internal sealed class HostSession : IDisposable
    {
        private static readonly TimeSpan LineTimeout = TimeSpan.FromSeconds(90);

        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly ScreenWriter output = new ScreenWriter();
        private readonly Thread phone;
        private readonly string previousDataDirectory;
        private readonly string previousHome;
        private readonly string previousTemp;
        private readonly string previousDocuments;
        private readonly bool pointed;

        private HostSession(QdexServerProcess server, bool pointed)
        {
            Server = server;
            this.pointed = pointed;
            previousDataDirectory = Device.DataDirectory;
            previousHome = Environment.GetEnvironmentVariable("HOME");
            previousTemp = Environment.GetEnvironmentVariable("TMPDIR");
            previousDocuments = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            // The session's own data folder (preferences, cache). It is removed when the tests end
            // rather than here: the app's process-wide file manager may keep its cache folder.
            var dataDirectory = Path.Combine(Path.GetTempPath(), "qdex-host-" + Guid.NewGuid().ToString("N"));
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => DeleteFolder(dataDirectory);
            Device.DataDirectory = dataDirectory;

            phone = new Thread(Run);
            phone.IsBackground = true;
            phone.Start();
        }

        /// <summary>
        /// The server the app talks to.
        /// </summary>
        public QdexServerProcess Server { get; private set; }

        /// <summary>
        /// Everything the host printed so far: the screens, and the input lines after "> ".
        /// </summary>
        public string Transcript
        {
            get { return output.Text; }
        }

        /// <summary>
        /// The last screen the host printed.
        /// </summary>
        public string Screen
        {
            get { return output.LastScreen; }
        }

        /// <summary>
        /// The code Program.Run gave once it ended (1 when the app stopped on an exception), else null.
        /// </summary>
        public int? ExitCode { get; private set; }

        /// <summary>
        /// Starts the server (with more arguments if given, e.g. "--modules", DIR), then the app on the
        /// host, and waits for the first screen. The library's answer from the server may come
        /// after it: a test waits for what it needs, as a user does ("wait NAME").
        /// </summary>
        public static HostSession Start(params string[] serverArguments)
        {
            return Start(true, serverArguments);
        }

        /// <summary>
        /// As Start, but the app is left at the server its own settings name, for a test that moves
        /// it to the session's server through the app's server setting.
        /// </summary>
        public static HostSession StartUnpointed(params string[] serverArguments)
        {
            return Start(false, serverArguments);
        }

        private static HostSession Start(bool pointed, string[] serverArguments)
        {
            var session = new HostSession(QdexServerProcess.Start(serverArguments), pointed);
            session.output.WaitForScreen(0, null, LineTimeout, session.phone);
            return session;
        }

        /// <summary>
        /// A copy of the server's modules folder, for a test to change and pass as "--modules", DIR;
        /// the test deletes it.
        /// </summary>
        public static string CopyServerModules()
        {
            var source = Path.Combine(Path.GetDirectoryName(QdexServerProcess.ProgramPath), "Modules");
            var copy = Path.Combine(Path.GetTempPath(), "qdex-modules-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        /// <summary>
        /// Types one line of the host's input (e.g. "tap Settings") and gives what the host printed
        /// for it, up to and including the screen after it.
        /// </summary>
        public string Send(string line)
        {
            var start = output.Length;
            lines.Add(line);
            return output.WaitForScreen(start, "> " + line + Environment.NewLine, LineTimeout, phone);
        }

        /// <summary>
        /// Waits until a view or link answers to the name, as a user waits for it to show, then taps
        /// it; gives what the host printed for the tap.
        /// </summary>
        public string WaitAndTap(string name)
        {
            Send("wait \"" + name + "\"");
            return Send("tap \"" + name + "\"");
        }

        public void Dispose()
        {
            lines.CompleteAdding();
            phone.Join(LineTimeout);
            QHttpEndpoints.RepoUrl = null;
            Device.DataDirectory = previousDataDirectory;
            Environment.SetEnvironmentVariable("HOME", previousHome);
            Environment.SetEnvironmentVariable("TMPDIR", previousTemp);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", previousDocuments);
            Server.Dispose();
        }

        /// <summary>
        /// The phone's thread: it is the app's UI thread while the session lasts.
        /// </summary>
        private void Run()
        {
            try
            {
                QTestApp.Initialize(pointed ? Server.Url : null);
                // On a phone the app's temporary (cache) folder, beside its documents folder, is
                // always there; the documents folder of this process is the tests' own.
                Directory.CreateDirectory(QContext.FileManager.TemporaryDirectory);
                QTestApp.CloseActivities();
                ExitCode = HostProgram.Run(typeof(QLibraryActivity).Assembly, new LineReader(lines), output, true);
                QTestApp.CloseActivities();
            }
            catch (Exception e)
            {
                output.Write("the session failed: " + e);
                output.Flush();
            }
        }

        private static void DeleteFolder(string folder)
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// The host's input: the lines the test sends, until the session ends.
        /// </summary>
        private sealed class LineReader : TextReader
        {
            private readonly BlockingCollection<string> lines;

            public LineReader(BlockingCollection<string> lines)
            {
                this.lines = lines;
            }

            public override string ReadLine()
            {
                string line;
                return lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
        }

        /// <summary>
        /// The host's output, kept for the test: the host flushes it after each screen it prints.
        /// </summary>
        private sealed class ScreenWriter : TextWriter
        {
            private readonly StringBuilder text = new StringBuilder();
            private readonly List<int> flushes = new List<int>();

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public int Length
            {
                get
                {
                    lock (text)
                    {
                        return text.Length;
                    }
                }
            }

            public string Text
            {
                get
                {
                    lock (text)
                    {
                        return text.ToString();
                    }
                }
            }

            public string LastScreen
            {
                get
                {
                    lock (text)
                    {
                        var end = flushes.Count > 0 ? flushes[flushes.Count - 1] : 0;
                        var start = flushes.Count > 1 ? flushes[flushes.Count - 2] : 0;
                        return text.ToString(start, end - start);
                    }
                }
            }

            public override void Write(char value)
            {
                lock (text)
                {
                    text.Append(value);
                }
            }

            public override void Write(string value)
            {
                lock (text)
                {
                    text.Append(value);
                }
            }

            public override void Write(char[] buffer, int index, int count)
            {
                lock (text)
                {
                    text.Append(buffer, index, count);
                }
            }

            public override void Flush()
            {
                lock (text)
                {
                    flushes.Add(text.Length);
                    Monitor.PulseAll(text);
                }
            }

            /// <summary>
            /// Waits for the first screen printed after the echo of an input line at or after start
            /// (or for the first screen, when no line was sent), and gives the text from the echo on.
            /// </summary>
            public string WaitForScreen(int start, string echoed, TimeSpan timeout, Thread phone)
            {
                var deadline = DateTime.UtcNow + timeout;
                lock (text)
                {
                    while (true)
                    {
                        var echo = echoed == null ? start : text.ToString().IndexOf(echoed, start, StringComparison.Ordinal);
                        var end = echo < 0 ? -1 : flushes.FirstOrDefault(f => f > echo);
                        if (end > 0 || !phone.IsAlive || DateTime.UtcNow > deadline)
                        {
                            return text.ToString(Math.Max(echo, start), (end > 0 ? end : text.Length) - Math.Max(echo, start));
                        }
                        Monitor.Wait(text, 100);
                    }
                }
            }
        }
    }
}
