using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// This class abstracts the use of HttpClient to provide a uniform way for developers to make requests/send data to remote servers.
    /// </summary>
    public abstract class QHttpClientBase : IQHttpClient, IDisposable
    {
        /// <summary>
        /// Timeout is held in milliseconds and converted to a TimeSpan on the underlying
        /// HttpClient; 30000 here equals 30 seconds.
        /// </summary>
        protected const int DefaultTimeout = 30000; // 30 seconds
        protected const string BasicAuthenticationScheme = "Basic";
        protected const string BearerAuthenticationScheme = "Bearer";

        private const string ClientIdKey = "client_id";
        private const string ClientSecretKey = "client_secret";

        protected static readonly UTF8Encoding encoding = new UTF8Encoding();

        protected HttpClient httpClient;
        protected bool useQdexAuthentication;

        public QHttpAuthentication Authentication { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
        public HttpRequestHeaders DefaultRequestHeaders => httpClient.DefaultRequestHeaders;
        public int Timeout 
        { 
            // Reading truncates any fractional milliseconds, so a value of 1500.7 ms reads back as
            // 1500.
            get => (int)httpClient.Timeout.TotalMilliseconds;
            // Both accessors go through httpClient, so they throw if it is null, before a derived
            // class creates it or after Dispose.
            set => httpClient.Timeout = TimeSpan.FromMilliseconds(value); 
        }

        protected QHttpClientBase()
        {
        }

        public abstract string ClientIdValue { get; }
        public abstract string ClientSecretValue { get; }

        /// <summary>
        /// Disposes this connection's underlying HTTP client. 
        /// </summary>
        public void Dispose()
        {
            // Only the managed path exists; after this call httpClient is null and any request or
            // Timeout access throws NullReferenceException.
            Dispose(true);
        }

        /// <summary>
        /// Disposes this connection's underlying HTTP client.  This method can be overriden by derived classes to use a
        /// different call to Dispose.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check makes a second Dispose call do nothing.
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }
        }

        /// <summary>
        /// Makes a GET request to the given server location.
        /// </summary>
        /// <param name="requestUri">The given URL.</param>
        /// <param name="cancellationToken">If provided, this cancellation token allows us to cancel this request.</param>
        /// <param name="checkForValidResponse">If true, throws an exception if the response is not valid.</param>
        /// <returns>A task whose .Result property contains the response.</returns>
        public async Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken, bool checkForValidResponse = true)
        {
            // The same pattern is used by every request method below: authenticate, send,
            // optionally check the status, and on any failure log the URL and reason, then rethrow
            // the original exception unchanged.
            try
            {
                AddAuthentication();
                var httpResponse = await httpClient.GetAsync(requestUri, cancellationToken);
                // When checkForValidResponse is false, error statuses are returned to the caller
                // as ordinary responses and are not logged.
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Makes a GET request to the given server location.
        /// </summary>
        /// <param name="requestUri">The given URL.</param>
        /// <param name="checkForValidResponse">If true, throws an exception if the response is not valid.</param>
        /// <returns>A task whose .Result property contains the response.</returns>
        public async Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption, bool checkForValidResponse = true)
        {
            try
            {
                AddAuthentication();
                var httpResponse = await httpClient.GetAsync(requestUri, completionOption);
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Makes a GET request to the given server location.
        /// </summary>
        /// <param name="requestUri">The given URL.</param>
        /// <param name="cancellationToken">If provided, this cancellation token allows us to cancel this request.</param>
        /// <param name="checkForValidResponse">If true, throws an exception if the response is not valid.</param>
        /// <returns>A task whose .Result property contains the response.</returns>
        public async Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken, bool checkForValidResponse = true)
        {
            try
            {
                AddAuthentication();
                var httpResponse = await httpClient.GetAsync(requestUri, completionOption, cancellationToken);
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Makes a DELETE request to the given server location.
        /// </summary>
        /// <param name="requestUri">The given URL.</param>
        /// <param name="checkForValidResponse">If true, throws an exception if the response is not valid.</param>
        /// <returns>A task whose .Result property contains the response.</returns>
        public async Task<HttpResponseMessage> DeleteAsync(string requestUri, bool checkForValidResponse = true)
        {
            try
            {
                AddAuthentication();
                // This overload has no cancellation token, so only Timeout can end a request that
                // hangs.
                var httpResponse = await httpClient.DeleteAsync(requestUri);
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        public async Task<HttpResponseMessage> DeleteAsync(string requestUri, CancellationToken cancellationToken, bool checkForValidResponse = true)
        {
            try
            {
                AddAuthentication();
                var httpResponse = await httpClient.DeleteAsync(requestUri, cancellationToken);
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Makes a post to a remote server with specified HTTP content, then waits for the final response, up until the specified timeout is reached.
        /// </summary>
        /// <param name="requestUri">The URL to post to.</param>
        /// <param name="httpContent">The HTTP content to send in the body of the HTTP post.</param>
        /// <param name="checkForValidResponse">If true, throws an exception if the response is not valid.</param>
        /// <returns>A task whose .Result property contains the response.</returns>
        public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent httpContent, bool checkForValidResponse = true)
        {
            try
            {
                AddAuthentication();
                var httpResponse = await httpClient.PostAsync(requestUri, httpContent);
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Makes a post to a remote server with specified HTTP content, then waits for the final response, up until the specified timeout is reached.
        /// </summary>
        /// <param name="requestUri">The URL to post to.</param>
        /// <param name="httpContent">The HTTP content to send in the body of the HTTP post.</param>
        /// <param name="cancellationToken">If provided, this cancellation token allows us to cancel this request.</param>
        /// <param name="checkForValidResponse">If true, throws an exception if the response is not valid.</param>
        /// <returns>A task whose .Result property contains the response.</returns>
        public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent httpContent, CancellationToken cancellationToken, bool checkForValidResponse = true)
        {
            try
            {
                AddAuthentication();
                var httpResponse = await httpClient.PostAsync(requestUri, httpContent, cancellationToken);
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Makes a put to a remote server with specified HTTP content, then waits for the final response, up until the specified timeout is reached.
        /// </summary>
        /// <param name="requestUri">The URL to put to.</param>
        /// <param name="httpContent">The HTTP content to send in the body of the HTTP put.</param>
        /// <param name="checkForValidResponse">If true, throws an exception if the response is not valid.</param>
        /// <returns>A task whose .Result property contains the response.</returns>
        public async Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent httpContent, bool checkForValidResponse = true)
        {
            try
            {
                AddAuthentication();
                var httpResponse = await httpClient.PutAsync(requestUri, httpContent);
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Makes a put to a remote server with specified HTTP content, then waits for the final response, up until the specified timeout is reached.
        /// </summary>
        /// <param name="requestUri">The URL to put to.</param>
        /// <param name="httpContent">The HTTP content to send in the body of the HTTP put.</param>
        /// <param name="cancellationToken">If provided, this cancellation token allows us to cancel this request.</param>
        /// <param name="checkForValidResponse">If true, throws an exception if the response is not valid.</param>
        /// <returns>A task whose .Result property contains the response.</returns>
        public async Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent httpContent, CancellationToken cancellationToken, bool checkForValidResponse = true)
        {
            try
            {
                AddAuthentication();
                var httpResponse = await httpClient.PutAsync(requestUri, httpContent, cancellationToken);
                if (checkForValidResponse)
                {
                    VerifyHttpResponseStatusCodeSuccess(httpResponse);
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                QLog.Write(this, string.Format(CoreResources.HttpRequestFailed_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Runs before every request and writes the Authorization header into
        /// DefaultRequestHeaders, so the header is shared by all later requests on this client, not
        /// just the current one.
        /// </summary>
        protected virtual void AddAuthentication()
        {
            // With any scheme other than Basic or Bearer, nothing is touched and whatever header
            // an earlier call set stays in place.
            switch (Authentication)
            {
                case QHttpAuthentication.Basic:
                    // If either credential is null the previous header is kept rather than
                    // cleared.
                    if (User != null && Password != null)
                    {
                        // Basic credentials are "user:password" as UTF-8 and then Base64; for
                        // example "a" and "b" give "a:b", which encodes to "YWI6Yg==".
                        var encoded = Convert.ToBase64String(encoding.GetBytes(User + ":" + Password));
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BasicAuthenticationScheme, encoded);
                    }
                    break;

                case QHttpAuthentication.Bearer:
                    // When useQdexAuthentication is set, the token comes from the shared account
                    // manager on every call, so a refreshed token is picked up without resetting
                    // AccessToken.
                    if (useQdexAuthentication) {
                        // Before a token response exists, the request goes out with whatever
                        // header was set before, possibly none.
                        if (QContext.AccountManager.TokenEndpointResponse != null) {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerAuthenticationScheme, QContext.AccountManager.TokenEndpointResponse.AccessToken);
                        }
                    } else {
                        // Used Personal Access Token
                        if (AccessToken != null)
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BearerAuthenticationScheme, AccessToken);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Derived classes can override this to apply their own success rule; the default throws
        /// HttpRequestException for any non-2xx status.
        /// </summary>
        protected virtual void VerifyHttpResponseStatusCodeSuccess(HttpResponseMessage httpResponse)
        {
            httpResponse.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// The caller's dictionary is changed in place by adding the client credentials.
        /// </summary>
        public FormUrlEncodedContent CreateFormUrlEncodedContent(Dictionary<string, string> dictionary)
        {
            // Dictionary.Add throws ArgumentException if the key is already present, so the
            // dictionary must not already contain client_id or client_secret, and the same
            // dictionary cannot be passed in twice.
            dictionary.Add(ClientIdKey, ClientIdValue);
            dictionary.Add(ClientSecretKey, ClientSecretValue);
            return new FormUrlEncodedContent(dictionary);
        }
    }
}
