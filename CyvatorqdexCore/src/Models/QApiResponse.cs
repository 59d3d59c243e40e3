/*
 * Wraps a result of type T with an HTTP status code and a message for JSON exchange, and derives
 * success from the code instead of storing it.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyvator.qdex.Core.Models
{
    public class QApiResponse<T>
    {
        public HttpStatusCode Code { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }

        /// <summary>
        /// Success means any code below 400, so 1xx, 2xx and 3xx responses all count; JsonIgnore
        /// keeps this derived flag out of the serialized payload.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccess => ((int)Code) < (int)HttpStatusCode.BadRequest;

        /// <summary>
        /// Defaults to 200 with the enum name "OK" as the message, and Data stays at default(T).
        /// </summary>
        public QApiResponse()
        {
            Code = HttpStatusCode.OK;
            Message = HttpStatusCode.OK.ToString();
        }

        public QApiResponse(T data)
        {
            Code = HttpStatusCode.OK;
            Message = HttpStatusCode.OK.ToString();
            Data = data;
        }

        /// <summary>
        /// Data stays at default(T); both the code and the message come from the caller.
        /// </summary>
        public QApiResponse(HttpStatusCode statusCode, string message)
        {
            Code = statusCode;
            Message = message;
        }

        public QApiResponse(HttpStatusCode statusCode, string message, T data)
        {
            Code = statusCode;
            Message = message;
            Data = data;
        }
    }
}
