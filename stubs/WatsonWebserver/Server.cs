// Stand-in for the WatsonWebserver NuGet package (namespace WatsonWebserver), which is not served
// here: a small HTTP server on System.Net.HttpListener with only the members that the app's debug
// API server (QApiServer) calls: the server with its default route, static routes and access
// control mode, and the request and response objects.

using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WatsonWebserver
{
    /// <summary>
    /// Listens on http://HOSTNAME:PORT/ for each given host name as soon as it is created, and
    /// answers each request with the static route that matches its method and path, or else with
    /// the default route.
    /// </summary>
    public class Server : IDisposable
    {
        #region Fields

        private readonly HttpListener listener;

        private readonly Func<HttpRequest, HttpResponse> defaultRoute;

        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        #endregion

        #region Constructors

        public Server(List<string> hostnames, int port, bool ssl, Func<HttpRequest, HttpResponse> defaultRoute)
        {
            if (defaultRoute == null)
            {
                throw new ArgumentNullException(nameof(defaultRoute));
            }

            if (hostnames == null || hostnames.Count == 0)
            {
                hostnames = new List<string> { "localhost" };
            }

            this.defaultRoute = defaultRoute;

            AccessControl = new AccessControlManager();
            StaticRoutes = new StaticRouteManager();

            listener = new HttpListener();
            foreach (var hostname in hostnames)
            {
                listener.Prefixes.Add((ssl ? "https://" : "http://") + hostname + ":" + port + "/");
            }
            listener.Start();

            Task.Run(() => AcceptConnections(tokenSource.Token));
        }

        #endregion

        #region Properties

        public AccessControlManager AccessControl { get; private set; }

        public StaticRouteManager StaticRoutes { get; private set; }

        /// <summary>
        /// Writes each request and its status code to the console when set.
        /// </summary>
        public bool Debug { get; set; }

        #endregion

        #region Public methods

        public void Dispose()
        {
            tokenSource.Cancel();

            if (listener.IsListening)
            {
                listener.Stop();
            }

            listener.Close();
        }

        #endregion

        #region Private methods

        private async Task AcceptConnections(CancellationToken token)
        {
            while (!token.IsCancellationRequested && listener.IsListening)
            {
                HttpListenerContext context;

                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }

                var _ = Task.Run(() => HandleContext(context));
            }
        }

        private void HandleContext(HttpListenerContext context)
        {
            HttpRequest request = null;
            HttpResponse response;

            try
            {
                request = new HttpRequest(context);

                if (!AccessControl.Permits(context.Request.RemoteEndPoint))
                {
                    response = new HttpResponse(request, false, 403, null, "text/plain", "Forbidden", true);
                }
                else
                {
                    var handler = StaticRoutes.Match(context.Request.HttpMethod, context.Request.Url.AbsolutePath) ?? defaultRoute;

                    response = handler(request) ?? new HttpResponse(request, false, 500, null, "text/plain", "No response.", true);
                }
            }
            catch (Exception ex)
            {
                response = new HttpResponse(request, false, 500, null, "text/plain", ex.Message, true);
            }

            if (Debug)
            {
                Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.RawUrl, response.StatusCode);
            }

            try
            {
                response.Send(context.Response);
            }
            catch (Exception)
            {
                // The client went away; nothing more can be sent.
            }
        }

        #endregion
    }
}
