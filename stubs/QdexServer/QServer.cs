// Stands in for the app's backend: this file routes the requests and keeps the app state, the analytics
// and the uploaded logs; QAccountStore keeps the accounts and tokens, QLibraryStore serves the modules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyvator.qdex.Stubs.QdexServer
{
    /// <summary>
    /// Answers the app's requests. Paths are matched without regard to case, as the app writes
    /// "api/v2/Account/..." in some places and "api/v2/account/..." in others.
    /// </summary>
    internal class QServer
    {
        private readonly object sync = new object();
        private readonly QServerOptions options;
        private readonly QAccountStore accounts;
        private readonly QLibraryStore library;

        /// <summary>
        /// The app state last posted by each account: the object holding StateObject and
        /// DateSynchronized.
        /// </summary>
        private readonly Dictionary<Guid, JObject> appStates = new Dictionary<Guid, JObject>();

        /// <summary>
        /// Every analytics event received, each with the source that sent it.
        /// </summary>
        private readonly List<JObject> analyticsEvents = new List<JObject>();

        public QServer(QServerOptions options)
        {
            this.options = options;
            accounts = new QAccountStore(options);
            library = new QLibraryStore(options.ModulesDirectory);
            Directory.CreateDirectory(LogsDirectory);
        }

        private string LogsDirectory => Path.Combine(options.DataDirectory, "logs");

        private string AnalyticsFile => Path.Combine(options.DataDirectory, "analytics.jsonl");

        public void Run(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            QReply reply;
            try
            {
                reply = Route(request);
            }
            catch (QBadRequestException e)
            {
                reply = QReply.Json(400, new JObject { ["Message"] = e.Message });
            }
            catch (Exception e)
            {
                reply = QReply.Json(500, new JObject { ["Message"] = "An error has occurred.", ["ExceptionMessage"] = e.Message });
            }
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.RawUrl, reply.Status);
            try
            {
                reply.Write(context.Response);
            }
            catch (Exception e)
            {
                Console.WriteLine("  answer not sent: " + e.Message);
            }
        }

        private QReply Route(HttpListenerRequest request)
        {
            var method = request.HttpMethod.ToUpperInvariant();
            var segments = request.Url.AbsolutePath.Trim('/').ToLowerInvariant().Split('/');
            var baseUrl = "http://" + request.Url.Authority + "/";

            if (segments.Length == 1 && segments[0] == "token")
            {
                return method == "POST" ? accounts.Token(ReadForm(request), request.Headers["X-Cyvator-Application"]) : NotAllowed(method);
            }
            if (segments.Length < 3 || segments[0] != "api" || segments[1] != "v2")
            {
                return NotFound(request);
            }

            var area = segments[2];
            var rest = segments.Skip(3).ToArray();
            if (area == "account")
            {
                return RouteAccount(request, method, rest);
            }
            if (area == "content" && rest.Length == 1 && rest[0] == "list")
            {
                if (method != "GET")
                {
                    return NotAllowed(method);
                }
                var clientType = request.QueryString["clientType"];
                int parsedClientType;
                if (clientType != null && !int.TryParse(clientType, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedClientType))
                {
                    throw new QBadRequestException("The value '" + clientType + "' is not valid for clientType.");
                }
                return library.ContentList(accounts.Authenticate(request), baseUrl);
            }
            if (area == "documents")
            {
                return RouteDocuments(request, method, rest, baseUrl);
            }
            if (area == "analytics" && rest.Length == 1 && rest[0] == "collect")
            {
                return method == "POST" ? CollectAnalytics(ReadJson(request)) : NotAllowed(method);
            }
            if (area == "logs" && rest.Length == 0)
            {
                return method == "POST" ? UploadLog(request) : NotAllowed(method);
            }
            return NotFound(request);
        }

        private QReply RouteAccount(HttpListenerRequest request, string method, string[] rest)
        {
            if (rest.Length == 1 && rest[0] == "register")
            {
                return method == "POST" ? accounts.Register(ReadJson(request)) : NotAllowed(method);
            }
            if (rest.Length == 1 && rest[0] == "forgot_password")
            {
                return method == "POST" ? accounts.ForgotPassword(ReadJson(request)) : NotAllowed(method);
            }

            // Everything else is for a signed-in caller.
            Guid accountId;
            var known = rest.Length == 1 && (rest[0] == "info" || rest[0] == "update" || rest[0] == "change_password" || rest[0] == "logout" || rest[0] == "clientappstate" || Guid.TryParse(rest[0], out accountId))
                || rest.Length == 2 && rest[1] == "consent" && Guid.TryParse(rest[0], out accountId);
            if (!known)
            {
                return NotFound(request);
            }
            var caller = accounts.Authenticate(request);
            if (caller == null)
            {
                return QReply.Unauthorized();
            }

            switch (rest[0])
            {
                case "info":
                    return method == "GET" ? accounts.Info(caller) : NotAllowed(method);
                case "update":
                    return method == "POST" ? accounts.Update(caller, ReadJson(request)) : NotAllowed(method);
                case "change_password":
                    return method == "POST" ? accounts.ChangePassword(caller, ReadJson(request)) : NotAllowed(method);
                case "logout":
                    return method == "POST" ? accounts.Logout(caller, ReadJson(request)) : NotAllowed(method);
                case "clientappstate":
                    if (method == "GET")
                    {
                        return GetAppState(caller);
                    }
                    return method == "POST" ? SaveAppState(caller, ReadJson(request)) : NotAllowed(method);
            }

            accountId = Guid.Parse(rest[0]);
            if (rest.Length == 2)
            {
                return method == "POST" ? accounts.UpdateConsent(caller, accountId, ReadJson(request)) : NotAllowed(method);
            }
            if (method != "DELETE")
            {
                return NotAllowed(method);
            }
            var reply = accounts.Delete(caller, accountId);
            if (reply.Status == 200)
            {
                lock (sync)
                {
                    appStates.Remove(accountId);
                }
            }
            return reply;
        }

        private QReply RouteDocuments(HttpListenerRequest request, string method, string[] rest, string baseUrl)
        {
            if (method != "GET")
            {
                return NotAllowed(method);
            }
            var caller = accounts.Authenticate(request);
            Guid id;
            if (rest.Length == 0)
            {
                return library.AllDocuments(caller, baseUrl);
            }
            if (rest.Length == 1 && Guid.TryParse(rest[0], out id))
            {
                return library.Document(caller, id, baseUrl);
            }
            if (rest.Length == 2 && rest[0] == "download" && Guid.TryParse(rest[1], out id))
            {
                return library.Download(caller, id);
            }
            if (rest.Length == 2 && rest[1] == "cover" && Guid.TryParse(rest[0], out id))
            {
                return library.Cover(caller, id);
            }
            return NotFound(request);
        }

        #region App state

        private QReply GetAppState(QCaller caller)
        {
            JObject stored;
            lock (sync)
            {
                appStates.TryGetValue(caller.Account.Id, out stored);
            }
            var data = stored != null ? (JObject)stored.DeepClone() : new JObject { ["StateObject"] = null, ["DateSynchronized"] = null };
            return QReply.Json(200, new JObject { ["data"] = data });
        }

        private QReply SaveAppState(QCaller caller, JObject body)
        {
            var stateObject = body["StateObject"];
            if (stateObject == null || stateObject.Type != JTokenType.String)
            {
                return QReply.ModelState("request.StateObject", "The StateObject field is required.");
            }
            try
            {
                // The state travels as a JSON text inside a string: it has to be a JSON object.
                JObject.Parse((string)stateObject);
            }
            catch (JsonException)
            {
                return QReply.ModelState("request.StateObject", "The StateObject field does not hold a JSON object.");
            }
            var dateSynchronized = DateTime.UtcNow;
            var dateToken = body["DateSynchronized"];
            if (dateToken != null && dateToken.Type != JTokenType.Null)
            {
                if (dateToken.Type != JTokenType.Date)
                {
                    return QReply.ModelState("request.DateSynchronized", "The DateSynchronized field is not a date.");
                }
                dateSynchronized = DateTime.SpecifyKind((DateTime)dateToken, DateTimeKind.Utc);
            }
            var stored = new JObject { ["StateObject"] = (string)stateObject, ["DateSynchronized"] = dateSynchronized };
            lock (sync)
            {
                appStates[caller.Account.Id] = stored;
            }
            return QReply.Json(200, new JObject { ["data"] = stored.DeepClone() });
        }

        #endregion

        #region Analytics and logs

        private static readonly string[] RequiredSourceFields = { "id", "device_id", "os_name", "os_version", "os_locales", "preferred_locale", "client_name", "client_version" };

        private QReply CollectAnalytics(JObject body)
        {
            var source = body["source"] as JObject;
            if (source == null)
            {
                return QReply.ModelState("request.source", "The source field is required.");
            }
            foreach (var field in RequiredSourceFields)
            {
                var value = source[field];
                if (value == null || value.Type == JTokenType.Null)
                {
                    return QReply.ModelState("request.source." + field, "The " + field + " field is required.");
                }
            }
            Guid sourceId;
            if (!Guid.TryParse((string)source["id"], out sourceId))
            {
                return QReply.ModelState("request.source.id", "The id field is not a valid identifier.");
            }
            var events = body["events"] as JArray;
            if (events == null)
            {
                return QReply.ModelState("request.events", "The events field is required.");
            }
            for (var i = 0; i < events.Count; i++)
            {
                var analyticsEvent = events[i] as JObject;
                if (analyticsEvent == null || analyticsEvent["timestamp"] == null || analyticsEvent["timestamp"].Type != JTokenType.Date
                    || analyticsEvent["action"] == null || string.IsNullOrEmpty((string)analyticsEvent["action"]))
                {
                    return QReply.ModelState("request.events[" + i + "]", "Each event needs a timestamp and an action.");
                }
            }

            var received = DateTime.UtcNow;
            var lines = new StringBuilder();
            lock (sync)
            {
                foreach (JObject analyticsEvent in events)
                {
                    var kept = new JObject { ["received"] = received, ["source"] = source, ["event"] = analyticsEvent };
                    analyticsEvents.Add(kept);
                    lines.AppendLine(kept.ToString(Formatting.None));
                }
                Directory.CreateDirectory(options.DataDirectory);
                File.AppendAllText(AnalyticsFile, lines.ToString());
            }
            return QReply.Json(200, new JObject { ["NumRecordsAffected"] = events.Count });
        }

        private QReply UploadLog(HttpListenerRequest request)
        {
            var contentType = request.ContentType ?? string.Empty;
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                return QReply.Json(415, new JObject { ["Message"] = "The request must be multipart/form-data." });
            }
            var boundary = QMultipart.GetParameter(contentType, "boundary");
            if (string.IsNullOrEmpty(boundary))
            {
                throw new QBadRequestException("The multipart content has no boundary.");
            }
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var part = QMultipart.Parse(body, boundary).FirstOrDefault(p => p.Name == "attachment");
            if (part == null || string.IsNullOrEmpty(part.FileName))
            {
                throw new QBadRequestException("The request has no file in an attachment part.");
            }

            // Only the file's own name is kept; a second upload of the same name is kept beside
            // the first.
            var fileName = Path.GetFileName(part.FileName.Replace('\\', '/'));
            if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
            {
                throw new QBadRequestException("The attachment's file name is not valid.");
            }
            string path;
            lock (sync)
            {
                Directory.CreateDirectory(LogsDirectory);
                path = Path.Combine(LogsDirectory, fileName);
                for (var copy = 2; File.Exists(path); copy++)
                {
                    path = Path.Combine(LogsDirectory, Path.GetFileNameWithoutExtension(fileName) + "-" + copy + Path.GetExtension(fileName));
                }
                File.WriteAllBytes(path, part.Content);
            }
            return QReply.Json(201, new JObject { ["file_name"] = Path.GetFileName(path), ["length"] = part.Content.Length });
        }

        #endregion

        #region Request helpers

        private static string ReadText(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The body as a JSON object; a missing or malformed body is a bad request.
        /// </summary>
        private static JObject ReadJson(HttpListenerRequest request)
        {
            var text = ReadText(request);
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new QBadRequestException("The request has no body.");
            }
            try
            {
                var settings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc };
                var body = JsonConvert.DeserializeObject<JToken>(text, settings) as JObject;
                if (body == null)
                {
                    throw new QBadRequestException("The request body is not a JSON object.");
                }
                return body;
            }
            catch (JsonException e)
            {
                throw new QBadRequestException("The request body is not valid JSON: " + e.Message);
            }
        }

        /// <summary>
        /// An application/x-www-form-urlencoded body as name/value pairs.
        /// </summary>
        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in ReadText(request).Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                var equals = pair.IndexOf('=');
                var name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                var value = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
                form[name] = value;
            }
            return form;
        }

        private static QReply NotFound(HttpListenerRequest request)
        {
            return QReply.Json(404, new JObject { ["Message"] = "No HTTP resource was found that matches the request URI '" + request.Url + "'." });
        }

        private static QReply NotAllowed(string method)
        {
            return QReply.Json(405, new JObject { ["Message"] = "The requested resource does not support http method '" + method + "'." });
        }

        #endregion
    }

    /// <summary>
    /// A status code, a body and any extra headers.
    /// </summary>
    internal class QReply
    {
        public int Status { get; private set; }

        public string ContentType { get; private set; }

        public byte[] Body { get; private set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public static QReply Json(int status, JToken body)
        {
            return new QReply
            {
                Status = status,
                ContentType = "application/json; charset=utf-8",
                Body = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)),
            };
        }

        /// <summary>
        /// A JSON string body, as the account service gives its success and refusal messages.
        /// </summary>
        public static QReply Message(int status, string message)
        {
            return Json(status, new JValue(message));
        }

        public static QReply Bytes(int status, string contentType, byte[] body)
        {
            return new QReply { Status = status, ContentType = contentType, Body = body };
        }

        /// <summary>
        /// A validation failure: the general message and one field's message.
        /// </summary>
        public static QReply ModelState(string field, params string[] messages)
        {
            return Json(400, new JObject
            {
                ["Message"] = "The request is invalid.",
                ["ModelState"] = new JObject { [field] = new JArray(messages) },
            });
        }

        /// <summary>
        /// A refusal that both of the app's error readers understand: the account replies are read
        /// for Message, the sign-in and session replies for error and error_description.
        /// </summary>
        public static QReply Error(int status, string error, string description)
        {
            return Json(status, new JObject
            {
                ["Message"] = description,
                ["error"] = error,
                ["error_description"] = description,
            });
        }

        public static QReply Unauthorized()
        {
            var reply = Error(401, "invalid_token", "Authorization has been denied for this request.");
            reply.Headers["WWW-Authenticate"] = "Bearer";
            return reply;
        }

        public void Write(HttpListenerResponse response)
        {
            response.StatusCode = Status;
            foreach (var header in Headers)
            {
                response.AddHeader(header.Key, header.Value);
            }
            response.ContentType = ContentType;
            response.ContentLength64 = Body.Length;
            response.OutputStream.Write(Body, 0, Body.Length);
            response.OutputStream.Close();
        }
    }

    internal class QBadRequestException : Exception
    {
        public QBadRequestException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Reads multipart/form-data bodies.
    /// </summary>
    internal static class QMultipart
    {
        internal class Part
        {
            public string Name { get; set; }

            public string FileName { get; set; }

            public byte[] Content { get; set; }
        }

        /// <summary>
        /// One parameter of a header value such as 'multipart/form-data; boundary="x"' or
        /// 'form-data; name=attachment; filename=a.log', unquoted.
        /// </summary>
        public static string GetParameter(string headerValue, string name)
        {
            foreach (var item in headerValue.Split(';').Skip(1))
            {
                var equals = item.IndexOf('=');
                if (equals > 0 && string.Equals(item.Substring(0, equals).Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Substring(equals + 1).Trim().Trim('"');
                }
            }
            return null;
        }

        public static List<Part> Parse(byte[] body, string boundary)
        {
            var parts = new List<Part>();
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                var headersStart = start + delimiter.Length;
                // "--" after the delimiter closes the body.
                if (headersStart + 1 < body.Length && body[headersStart] == '-' && body[headersStart + 1] == '-')
                {
                    break;
                }
                var headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
                var next = IndexOf(body, delimiter, headersStart);
                if (headersEnd < 0 || next < 0 || headersEnd > next)
                {
                    break;
                }
                var headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
                var contentStart = headersEnd + 4;
                // The CRLF before the next delimiter belongs to the delimiter.
                var contentEnd = Math.Max(contentStart, next - 2);
                var part = new Part { Content = new byte[contentEnd - contentStart] };
                Array.Copy(body, contentStart, part.Content, 0, part.Content.Length);
                foreach (var line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        part.Name = GetParameter(line, "name");
                        part.FileName = GetParameter(line, "filename");
                    }
                }
                parts.Add(part);
                start = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
