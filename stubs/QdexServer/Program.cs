// Stands in for the app's backend: accounts and sign-in, the learning module library, the app state kept
// per account, analytics collection and log uploads. It listens on 127.0.0.1 only and answers the
// requests the app makes, with the paths, JSON names and status codes that the app's code reads.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Cyvator.qdex.Stubs.QdexServer
{
    /// <summary>
    /// Starts the server. Arguments:
    ///   --port N                    port on 127.0.0.1 (default 5080; 0 picks a free port)
    ///   --token-lifetime S          access token lifetime in seconds (default 3600)
    ///   --refresh-token-lifetime S  refresh token lifetime in seconds (default 1209600, 14 days)
    ///   --modules DIR               folder of learning modules (default: Modules beside the program)
    ///   --accounts FILE             accounts to start with (default: accounts.json beside the program)
    ///   --data DIR                  where uploaded logs and received analytics are kept
    ///                               (default: a qdex-server folder in the system's temporary folder)
    /// The first line printed is "listening on URL", the second "data in DIR".
    /// </summary>
    internal static class Program
    {
        private const int DefaultPort = 5080;

        private static int Main(string[] args)
        {
            var options = new QServerOptions();
            var port = DefaultPort;
            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    var name = args[i];
                    if (i + 1 >= args.Length)
                    {
                        throw new ArgumentException("missing value for " + name);
                    }
                    var value = args[++i];
                    switch (name)
                    {
                        case "--port":
                            port = int.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        case "--token-lifetime":
                            options.TokenLifetime = TimeSpan.FromSeconds(int.Parse(value, CultureInfo.InvariantCulture));
                            break;
                        case "--refresh-token-lifetime":
                            options.RefreshTokenLifetime = TimeSpan.FromSeconds(int.Parse(value, CultureInfo.InvariantCulture));
                            break;
                        case "--modules":
                            options.ModulesDirectory = Path.GetFullPath(value);
                            break;
                        case "--accounts":
                            options.AccountsFile = Path.GetFullPath(value);
                            break;
                        case "--data":
                            options.DataDirectory = Path.GetFullPath(value);
                            break;
                        default:
                            throw new ArgumentException("unknown argument " + name);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: QdexServer [--port N] [--token-lifetime S] [--refresh-token-lifetime S] [--modules DIR] [--accounts FILE] [--data DIR]");
                return 2;
            }

            if (port == 0)
            {
                port = FindFreePort();
            }

            var server = new QServer(options);
            var listener = new HttpListener();
            var prefix = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(prefix);
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("cannot listen on " + prefix + ": " + e.Message);
                return 1;
            }

            Console.WriteLine("listening on " + prefix);
            Console.WriteLine("data in " + options.DataDirectory);
            Console.Out.Flush();

            var stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();

            var thread = new Thread(() => server.Run(listener));
            thread.IsBackground = true;
            thread.Start();

            stop.Wait();
            listener.Close();
            return 0;
        }

        /// <summary>
        /// HttpListener can't bind port 0, so a free port is asked of the system first.
        /// </summary>
        private static int FindFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    /// <summary>
    /// Settings taken from the command line.
    /// </summary>
    internal class QServerOptions
    {
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

        public TimeSpan RefreshTokenLifetime { get; set; } = TimeSpan.FromDays(14);

        public string ModulesDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Modules");

        public string AccountsFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "accounts.json");

        public string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "qdex-server");
    }
}
