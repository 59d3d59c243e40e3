/*
 * Declares an asynchronous HTTP client with a choice of authentication scheme, credentials, a
 * timeout and shared default headers. It offers GET, DELETE, POST and PUT calls that each return
 * the HttpResponseMessage. Every request overload takes a checkForValidResponse flag that defaults
 * to true. The overloads of one verb differ only in whether they also take a CancellationToken, an
 * HttpCompletionOption, or both. The interface extends IDisposable, so whoever creates a client
 * must dispose it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Basic and Bearer are the standard HTTP authorization schemes; Basic carries a user and
    /// password, and Bearer carries a token.
    /// </summary>
    public enum QHttpAuthentication
    {
        None,
        Basic,
        Bearer
    }

    public interface IQHttpClient : IDisposable
    {
        QHttpAuthentication Authentication { get; set; }
        int Timeout { get; set; }
        string User { get; set; }
        string Password { get; set; }
        string AccessToken { get; set; }

        HttpRequestHeaders DefaultRequestHeaders { get; }

        Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken, bool checkForValidResponse = true);

        Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption, bool checkForValidResponse = true);

        /// <summary>
        /// With HttpCompletionOption.ResponseHeadersRead the task can complete once the headers
        /// arrive, before the body has been read.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken, bool checkForValidResponse = true);

        Task<HttpResponseMessage> DeleteAsync(string requestUri, bool checkForValidResponse = true);

        Task<HttpResponseMessage> DeleteAsync(string requestUri, CancellationToken cancellationToken, bool checkForValidResponse = true);

        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent httpContent, bool checkForValidResponse = true);

        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent httpContent, CancellationToken cancellationToken, bool checkForValidResponse = true);

        Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent httpContent, bool checkForValidResponse = true);

        Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent httpContent, CancellationToken cancellationToken, bool checkForValidResponse = true);

        /// <summary>
        /// Builds form-urlencoded HttpContent from key/value pairs, ready to pass to PostAsync or
        /// PutAsync.
        /// </summary>
        FormUrlEncodedContent CreateFormUrlEncodedContent(Dictionary<string, string> dictionary);
    }
}
