/*
 * Runs a local HTTP server, built on WatsonWebserver, through which another process can read or
 * replace the stored access token, log out, refresh or invalidate tokens, show a notification,
 * read the login status and tear down the shared QContext. The constructor only collects the
 * addresses to bind, and Start must then be called to create the server and register the routes.
 * Stop disposes the server, and a later Start builds a new one. Each handler resolves its services
 * from QContext.Container when the request arrives, and every reply is built through
 * CreateResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WatsonWebserver;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Newtonsoft.Json;
using System.Text;
using Unity;
using Cyvator.qdex.Play.Core.Services.Interfaces;

namespace Cyvator.qdex.Play.Core.Services.Classes
{
    public class QApiServer : IQApiServer
    {
        #region Constants

        /// <summary>
        /// Storage key for the saved token response, read directly by GetTokenRoute and Logout.
        /// </summary>
        const string ACCESS_TOKEN_RESPONSE_KEY = "accessTokenResponseKey";

        #endregion

        #region Fields

        /// <summary>
        /// Every address in hostnames listens on this one fixed port.
        /// </summary>
        public const int port = 65531;

        /// <summary>
        /// Filled once by Initialize and handed to the Server constructor in Start.
        /// </summary>
        private List<string> hostnames;

        /// <summary>
        /// Null until Start runs and again after Stop, which is why Stop checks it.
        /// </summary>
        private Server host;

        const string textContentType = "text/plain";

        const string jsonContentType = "application/json";

        /// <summary>
        /// Route paths keep both the leading and the trailing slash and are matched as static
        /// routes in Start.
        /// </summary>
        const string tokenEndpointName = "/access_token/";

        const string logoutEndpointName = "/logout/";

        const string displayNotificationEndpointName = "/display_notification/";

        const string invalidateAccessTokenEndpointName = "/invalidate_access_token/";

        const string invalidateRefreshTokenEndpointName = "/invalidate_refresh_token/";

        const string refreshAccessTokenEndpointName = "/refresh_access_token/";

        const string loginStatusEndpointName = "/login_status/";

        const string terminateContextEndpointName = "/terminate_context/";

        const string disposeContainerEndpointName = "/dispose_container/";

        const string nullContainerEndpointName = "/null_container/";

        /// <summary>
        /// Read once when the object is built, so DefaultRoute reports these values even if
        /// QContext.Device changes later.
        /// </summary>
        private readonly string applicationName = QContext.Device.ApplicationName;

        private readonly string applicationVersion = QContext.Device.ApplicationVersion;

        #endregion

        #region Constructors/initialization

        /// <summary>
        /// No server exists yet, so nothing listens until Start is called.
        /// </summary>
        public QApiServer()
        {
            Initialize();
        }

        #endregion

        #region Public methods

        public void Start()
        {
            // Requests that match no static route below fall through to DefaultRoute.
            host = new Server(hostnames, port, false, DefaultRoute);

            // DefaultPermit admits every client that is not explicitly denied.
            host.AccessControl.Mode = AccessControlMode.DefaultPermit;

            host.Debug = false;

            host.StaticRoutes.Add(HttpMethod.GET, tokenEndpointName, GetTokenRoute);

            host.StaticRoutes.Add(HttpMethod.POST, tokenEndpointName, PostTokenRoute);

            host.StaticRoutes.Add(HttpMethod.GET, logoutEndpointName, GetLogoutRoute);

            host.StaticRoutes.Add(HttpMethod.POST, displayNotificationEndpointName, PostNotificationRoute);

            host.StaticRoutes.Add(HttpMethod.POST, invalidateAccessTokenEndpointName, InvalidateAccessTokenRoute);

            host.StaticRoutes.Add(HttpMethod.POST, invalidateRefreshTokenEndpointName, InvalidateRefreshTokenRoute);

            host.StaticRoutes.Add(HttpMethod.POST, refreshAccessTokenEndpointName, RefreshAccessTokenRoute);

            host.StaticRoutes.Add(HttpMethod.GET, loginStatusEndpointName, GetLoginStatus);

            host.StaticRoutes.Add(HttpMethod.GET, terminateContextEndpointName, GetTerminateContextRoute);

            host.StaticRoutes.Add(HttpMethod.GET, disposeContainerEndpointName, GetDisposeContainerRoute);

            host.StaticRoutes.Add(HttpMethod.GET, nullContainerEndpointName, GetNullContainerRoute);
        }

        public void Stop()
        {
            if (host != null)
            {
                host.Dispose();

                host = null;
            }
        }

        #endregion

        #region Private methods

        void Initialize()
        {
            // Copying into a list runs the deferred address query once, here, instead of each time
            // the list is read.
            hostnames = new List<string>(GetLocalIPAddresses());
        }

        /// <summary>
        /// Answers with the application name and version, separated by a space.
        /// </summary>
        private HttpResponse DefaultRoute(HttpRequest request)
        {
            return CreateOkResponse(request, $"{applicationName} {applicationVersion}", contentType: textContentType);
        }

        private HttpResponse PostTokenRoute(HttpRequest request)
        {
            // A substring check, so a header such as "application/json; charset=utf-8" still
            // passes.
            if (!request.ContentType.Contains(jsonContentType))
            {
                return CreateBadRequestResponse(request, $"Content should be {jsonContentType}, not {request.ContentType}");
            }

            if (request.Data == null || request.Data.Length == 0)
            {
                return CreateBadRequestResponse(request, "Request body is empty.");
            }

            // The body is decoded as UTF-8 before it is deserialized.
            string jsonText = Encoding.UTF8.GetString(request.Data);

            try
            {
                QAccessTokenResponseModel storedAccessTokenResponseModel = JsonConvert.DeserializeObject<QAccessTokenResponseModel>(jsonText);

                if (storedAccessTokenResponseModel == null || storedAccessTokenResponseModel == null)
                {
                    return CreateBadRequestResponse(request, "Bad access token provided.");
                }

                var accountManager = QContext.Container.Resolve<IQAccountManager>();

                // Wait blocks until the previous session has been logged out. Logout reads the
                // token from storage, so this must finish before StoreToken saves the new token.
                // Any exception arrives wrapped in an AggregateException and is caught below as a
                // 500.
                Task.Run(async () =>
                {
                    await Logout(accountManager);

                    return;
                }).Wait();

                accountManager.StoreToken(storedAccessTokenResponseModel);

                // Not awaited, so the 200 goes out before the library update ends, and its
                // failures never reach the catch below.
                Task.Run(async () =>
                {
                    await QContext.Container.Resolve<Cyvator.qdex.Core.Library.IQLibraryManager>().UpdateFromRemoteAsync();

                    return;
                });
            }
            catch (Exception ex)
            {
                // The reply carries both the exception message and its stack trace, separated by a
                // newline.
                return CreateServerErrorResponse(request, $"There was an error saving the access token: {ex.Message} \n{ex.StackTrace}");
            }

            return CreateOkResponse(request, string.Empty, textContentType);
        }

        private HttpResponse GetTokenRoute(HttpRequest request)
        {
            // Reads straight from token storage under the shared key rather than asking the
            // account manager.
            IQTokenStorage storage = QContext.Container.Resolve<IQTokenStorage>();

            QAccessTokenResponseModel model = storage.Load<QAccessTokenResponseModel>(ACCESS_TOKEN_RESPONSE_KEY);

            if (model == null || model == null)
            {
                return CreateNotFoundResponse(request, "No token found.");
            }

            // The whole stored model, refresh token included, is returned as JSON.
            return CreateOkResponse(request, JsonConvert.SerializeObject(model), contentType: jsonContentType);
        }

        private HttpResponse GetLogoutRoute(HttpRequest request)
        {
            var accountManager = QContext.Container.Resolve<IQAccountManager>();

            // Runs in the background, so the caller gets 200 whatever the logout result is.
            Task.Run(async () =>
            {
                await Logout(accountManager);

                return;
            });

            return CreateOkResponse(request, string.Empty, textContentType);
        }

        private HttpResponse PostNotificationRoute(HttpRequest request)
        {
            // Only plain text is accepted, and the body becomes the notification message as is.
            if (!request.ContentType.Contains(textContentType))
            {
                return CreateBadRequestResponse(request, $"Content should be {textContentType}, not {request.ContentType}");
            }

            if (request.Data == null || request.Data.Length == 0)
            {
                return CreateBadRequestResponse(request, $"Request body is empty.");
            }

            string text = Encoding.UTF8.GetString(request.Data);

            var notificationBar = QContext.Container.Resolve<IQNotificationBar>();

            notificationBar.SetMessage(text);

            // With no time limit set, the bar stays visible until something else hides it.
            notificationBar.SetDuration(QNotificationDuration.Indefinite);

            notificationBar.Show();

            return CreateOkResponse(request, string.Empty, textContentType);
        }

        private HttpResponse InvalidateRefreshTokenRoute(HttpRequest request)
        {
            var accountManager = QContext.Container.Resolve<IQAccountManager>();

            var models = accountManager.TokenEndpointResponse;

            // Having no token is not treated as an error, so the route still answers 200 and
            // changes nothing.
            if (models == null)
            {
                return CreateOkResponse(request, string.Empty, textContentType);
            }

            // The refresh token is cleared and the expiry set to midnight at the start of today.
            // The changed model is then saved through StoreToken.
            models.RefreshToken = null;

            models.ExpiresUtc = DateTime.Today;

            accountManager.StoreToken(models);

            return CreateOkResponse(request, string.Empty, textContentType);
        }

        private HttpResponse InvalidateAccessTokenRoute(HttpRequest request)
        {
            var accountManager = QContext.Container.Resolve<IQAccountManager>();

            var models = accountManager.TokenEndpointResponse;

            if (models == null)
            {
                return CreateOkResponse(request, string.Empty, textContentType);
            }

            // Only the access token is cleared, while the refresh token and the expiry stay as
            // they were before the model is saved again.
            models.AccessToken = null;

            accountManager.StoreToken(models);

            return CreateOkResponse(request, string.Empty, textContentType);
        }

        private HttpResponse RefreshAccessTokenRoute(HttpRequest request)
        {
            var accountManager = QContext.Container.Resolve<IQAccountManager>();

            // Runs in the background, so the 200 does not mean the refresh succeeded.
            Task.Run(async () =>
            {
                await accountManager.RefreshCurrentAccessToken();

                return;
            });

            return CreateOkResponse(request, string.Empty, textContentType);
        }

        private HttpResponse GetLoginStatus(HttpRequest request)
        {
            var status = QContext.Container.Resolve<IQAccountManager>().LoginStatus;

            // The status is sent as its ToString text.
            return CreateOkResponse(request, status.ToString(), contentType: textContentType);
        }

        private HttpResponse GetTerminateContextRoute(HttpRequest request)
        {
            // Called on the request thread, before the reply is built.
            QContext.Terminate();

            return CreateOkResponse(request, $"Context terminated successfully.", contentType: textContentType);
        }

        private HttpResponse GetDisposeContainerRoute(HttpRequest request)
        {
            // Other routes resolve their services from this container on each request.
            QContext.Container.Dispose();

            return CreateOkResponse(request, $"QContext.Container disposed of successfully.", contentType: textContentType);
        }

        private HttpResponse GetNullContainerRoute(HttpRequest request)
        {
            // Each other route reads this property when it runs, so it sees the null from then on.
            QContext.Container = null;

            return CreateOkResponse(request, $"QContext.Container set to null successfully.", contentType: textContentType);
        }

        /// <summary>
        /// Headers are passed as null, so each response carries only the given status, content type
        /// and message.
        /// </summary>
        private HttpResponse CreateResponse(HttpRequest request, bool success, int statusCode, string contentType, string message)
        {
            return new HttpResponse(request, success, statusCode, null, contentType, message, true);
        }

        private HttpResponse CreateNotFoundResponse(HttpRequest request, string message)
        {
            return CreateResponse(request, false, 404, textContentType, message);
        }

        private HttpResponse CreateBadRequestResponse(HttpRequest request, string message)
        {
            return CreateResponse(request, false, 400, textContentType, message);
        }

        private HttpResponse CreateServerErrorResponse(HttpRequest request, string message)
        {
            return CreateResponse(request, false, 500, textContentType, message);
        }

        /// <summary>
        /// When no content type is given, it defaults to the same text/plain value as
        /// textContentType.
        /// </summary>
        private HttpResponse CreateOkResponse(HttpRequest request, string message, string contentType = "text/plain")
        {
            return CreateResponse(request, false, 200, contentType, message);
        }

        #endregion

        #region Static methods

        static private IEnumerable<string> GetLocalIPAddresses()
        {
            return
                from x in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                from y in x.GetIPProperties().UnicastAddresses.Select(a => a.Address)
                where y.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && System.Net.IPAddress.IsLoopback(y)
                select y.ToString();
        }

        /// <summary>
        /// Ends the current session only when a token is stored and still holds a refresh token.
        /// With no stored token, or one whose refresh token is null, the method returns without
        /// calling the account manager.
        /// </summary>
        private static async Task Logout(IQAccountManager accountManager)
        {
            var model = QContext.Container.Resolve<IQTokenStorage>().Load<QAccessTokenResponseModel>(ACCESS_TOKEN_RESPONSE_KEY);

            if (model != null && model.RefreshToken != null)
            {
                await accountManager.Logout(QLogoutOption.CurrentSession, false);
            }
        }

        #endregion
    }
}
