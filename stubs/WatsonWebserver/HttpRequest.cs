// Stand-in for the WatsonWebserver NuGet package: see Server.cs.

using System.IO;
using System.Net;

namespace WatsonWebserver
{
    /// <summary>
    /// A request as the routes see it: its content type and its body.
    /// </summary>
    public class HttpRequest
    {
        #region Constructors

        internal HttpRequest(HttpListenerContext context)
        {
            ContentType = context.Request.ContentType ?? string.Empty;

            if (context.Request.HasEntityBody)
            {
                using (var body = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(body);
                    Data = body.ToArray();
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Content-Type header, or an empty string when the request has none.
        /// </summary>
        public string ContentType { get; private set; }

        /// <summary>
        /// The request body, or null when the request has none.
        /// </summary>
        public byte[] Data { get; private set; }

        #endregion
    }
}
