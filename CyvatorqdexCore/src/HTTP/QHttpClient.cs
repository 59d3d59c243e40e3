using System;
using System.Net;
using System.Net.Http;
using Unity;
using Cyvator.qdex.Core.Communications;

namespace Cyvator.qdex.Core.HTTP
{
    /// <summary>
    /// Disposable http client class for standard qdex routines, such as login, and caching log file uploads.
    /// </summary>
    internal class QHttpClient : QHttpClientBase
    {
        const string ClientId = "YOUR_CLIENT_ID";
        const string ClientSecret = "YOUR_CLIENT_SECRET";

        public override string ClientIdValue => ClientId;

        public override string ClientSecretValue => ClientSecret;

        #region C'tors/ D'tors
        /// <summary>
        /// Instantiates a <see cref="QHttpClient"/>.
        /// </summary>
        /// <param name="usesQdexAuthentication">See <see cref="useQdexAuthentication"/>.</param>
        [InjectionConstructor]
        public QHttpClient(bool usesQdexAuthentication = true)
        {
            // The flag selects between a handler carrying basic credentials and a plain client
            // without authentication.
            useQdexAuthentication = usesQdexAuthentication;

            if (useQdexAuthentication)
            {
                // Ensures the client is SpecSharp friendly, and has the qdex authentication scheme
                SetUpQdexClient();
            }
            else
            {
                // Requests give up after 30 seconds.
                httpClient = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(DefaultTimeout) };
                Authentication = QHttpAuthentication.None;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Makes the client SpecSharp friendly and sets up the qdex authentication scheme for logs (default username and password)
        /// </summary>
        private void SetUpQdexClient()
        {
            HttpClientHandler handler = new HttpClientHandler();

            CredentialCache cache = new CredentialCache();
            // Credentials are offered only for URIs under LogsUrl and only for the basic scheme.
            cache.Add(new Uri(QHttpEndpoints.LogsUrl), BasicAuthenticationScheme, new NetworkCredential(QHttpEndpoints.DefaultUsername, QHttpEndpoints.DefaultPassword));
            handler.Credentials = cache;

            // true makes the client dispose the handler with itself.
            httpClient = new HttpClient(handler, true);

            // Added after httpClient is assigned, so these headers go with every request from this
            // client.
            DefaultRequestHeaders.Add("X-Cyvator-Application", "qdex Play");
            DefaultRequestHeaders.Add("X-Cyvator-Version", QContext.Version.ToString());

            httpClient.Timeout = TimeSpan.FromMilliseconds(DefaultTimeout);

            Authentication = QHttpAuthentication.None;
        }
        #endregion
    }
}
