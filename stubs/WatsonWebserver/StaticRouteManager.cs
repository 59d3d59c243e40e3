// Stand-in for the WatsonWebserver NuGet package: see Server.cs.

using System;
using System.Collections.Generic;

namespace WatsonWebserver
{
    /// <summary>
    /// Routes for fixed paths. Paths are compared without case and with one leading and one
    /// trailing slash, so "/status" and "/Status/" name the same route.
    /// </summary>
    public class StaticRouteManager
    {
        #region Fields

        private readonly Dictionary<string, Func<HttpRequest, HttpResponse>> routes = new Dictionary<string, Func<HttpRequest, HttpResponse>>();

        private readonly object routesLock = new object();

        #endregion

        #region Constructors

        internal StaticRouteManager()
        {
        }

        #endregion

        #region Public methods

        public void Add(HttpMethod method, string path, Func<HttpRequest, HttpResponse> handler)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            lock (routesLock)
            {
                routes.Add(Key(method.ToString(), path), handler);
            }
        }

        #endregion

        #region Internal methods

        internal Func<HttpRequest, HttpResponse> Match(string method, string path)
        {
            Func<HttpRequest, HttpResponse> handler;

            lock (routesLock)
            {
                return routes.TryGetValue(Key(method, path), out handler) ? handler : null;
            }
        }

        #endregion

        #region Private methods

        private static string Key(string method, string path)
        {
            path = path.ToLowerInvariant();

            if (!path.StartsWith("/", StringComparison.Ordinal))
            {
                path = "/" + path;
            }

            if (!path.EndsWith("/", StringComparison.Ordinal))
            {
                path = path + "/";
            }

            return method.ToUpperInvariant() + " " + path;
        }

        #endregion
    }
}
