// Stand-in for the WatsonWebserver NuGet package: see Server.cs.

using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.Json;

namespace WatsonWebserver
{
    /// <summary>
    /// A response that a route returns. A raw response sends its data as it is; any other one
    /// sends a JSON object holding the success flag, the status code and the data.
    /// </summary>
    public class HttpResponse
    {
        #region Fields

        private readonly Dictionary<string, string> headers;

        private readonly string contentType;

        private readonly object data;

        private readonly bool rawResponse;

        #endregion

        #region Constructors

        public HttpResponse(HttpRequest request, bool success, int statusCode, Dictionary<string, string> headers, string contentType, object data, bool rawResponse)
        {
            Success = success;
            StatusCode = statusCode;
            this.headers = headers;
            this.contentType = contentType;
            this.data = data;
            this.rawResponse = rawResponse;
        }

        #endregion

        #region Properties

        public bool Success { get; private set; }

        public int StatusCode { get; private set; }

        #endregion

        #region Internal methods

        internal void Send(HttpListenerResponse response)
        {
            byte[] body;

            if (rawResponse)
            {
                body = data as byte[] ?? Encoding.UTF8.GetBytes(data == null ? string.Empty : data.ToString());
                response.ContentType = contentType;
            }
            else
            {
                body = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
                {
                    { "success", Success },
                    { "statusCode", StatusCode },
                    { "data", data is byte[] ? Encoding.UTF8.GetString((byte[])data) : data }
                });
                response.ContentType = "application/json";
            }

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    response.Headers[header.Key] = header.Value;
                }
            }

            response.StatusCode = StatusCode;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }

        #endregion
    }
}
