using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Cyvator.qdex.Core.Common;

namespace Cyvator.qdex.Core.Communications
{
    #region Response Structures

    /// <summary>
    /// Holds details regarding the result of a HTTP REST call.
    /// </summary>
    public class QRestResponse
    {
        /// <summary>
        /// Represents a successful HTTP REST call. 
        /// </summary>
        public const string Success = "success";
        /// <summary>
        /// Represents a failed HTTP REST call.
        /// </summary>
        public const string Failure = "failure";
        /// <summary>
        /// Represents an exception during an HTTP REST call.
        /// </summary>
        public const string Error = "error";

        /// <summary>
        /// Represents the current state of the REST call represented using <see cref="Success"/>, <see cref="Failure"/> or <see cref="Error"/>.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Represents the HTTP Status Code for a particular REST call. 
        /// </summary>
        public int StatusCode { get; set; }
        /// <summary>
        /// Holds the HTTP message transmitted from the service.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Determines if the body of the HTTP call contains multipart data.
        /// </summary>
        public bool IsMultipart { get; set; }
        /// <summary>
        /// Returns the <see cref="MediaTypeHeaderValue.MediaType"/> returned from the REST call. 
        /// </summary>
        public string MediaType => ContentHeaders?.ContentType?.MediaType;
        /// <summary>
        /// Represents the HTTP Response header returned from the REST call. 
        /// </summary>
        public HttpResponseHeaders ResponseHeaders { get; set; }
        /// <summary>
        /// Represents the HTTP Content header returned from the REST call. 
        /// </summary>
        public HttpContentHeaders ContentHeaders { get; set; }
        /// <summary>
        /// Represents the local file path of the document if the result was saved.
        /// </summary>
        public string LocalFilePath { get; set; }
        /// <summary>
        /// Result from the HTTP REST call.
        /// </summary>
        public Object Result { get; set; }

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public QRestResponse(string status, int statusCode = 200, string message = "", HttpResponseHeaders responseHeaders = null, HttpContentHeaders contentHeaders = null, object result = null)
        {
            // Only these six members are set here; IsMultipart and LocalFilePath keep their
            // defaults (false and null) until assigned by the caller.
            Status = status;
            StatusCode = statusCode;
            Message = message;
            ResponseHeaders = responseHeaders;
            ContentHeaders = contentHeaders;
            Result = result;
        }

        /// <summary>
        /// Returns the JSON formatted text response from the service. 
        /// </summary>
        public override string ToString()
        {
            string json = null;
            // A batch result is a list of nested responses; only each inner Result is serialized,
            // so per-call status, codes and headers are dropped from the JSON.
            if (Result is IList<QRestResponse>)
            {
                // Order follows the list, so the JSON array lines up index for index with the
                // batch.
                List<Object> jsonObjects = new List<object>();
                foreach (QRestResponse restResponse in (IList<QRestResponse>)Result)
                {
                    jsonObjects.Add(restResponse.Result);
                }

                json = JsonConvert.SerializeObject(jsonObjects);
            }
            else
            {
                // A null Result serializes to the JSON text "null", not to an empty string.
                json = JsonConvert.SerializeObject(Result);
            }
            return json;
        }
    }
    #endregion

}
