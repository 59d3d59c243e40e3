/*
 * Drives the app's account manager against a QdexServerProcess that each test starts, after
 * QTestApp.Start points the app at it. The first test takes one fresh account through
 * registration, a failed login, a details update, a password change, consent, sign-out, sign-in
 * and deletion, and checks the login status, the saved token and the alert texts along the way.
 * The second uses short token lifetimes to watch the access token get refreshed and then a refresh
 * be refused. The third checks that image fetches to a host other than the repository carry no
 * Authorization header. PasswordLogin builds the sign-in request that ApiServerTests also uses.
 */
using System;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Services;
using Unity;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The account jobs through the app's account manager, against the backend stand-in.
    /// </summary>
    [Collection("Platform")]
    public class AccountTests
    {
        /// <summary>
        /// The key the assertions read the saved access token response under; the checks after
        /// registration and sign-out hold only if it matches the key the account manager writes to.
        /// </summary>
        private const string TokenStorageKey = "accessTokenResponseKey";

        [Fact]
        public async Task AnAccountIsRegisteredChangedSignedOutAndDeleted()
        {
            using (var server = QdexServerProcess.Start())
            {
                QTestApp.Start(server);
                var accounts = QContext.AccountManager;
                // A GUID in "N" format (32 hex digits, no dashes) makes the address new on each
                // run, so registration never collides with an account from an earlier run.
                var email = "reader." + Guid.NewGuid().ToString("N") + "@school.example";

                // RegisterAccount returning true and the status then being LoggedIn shows that
                // registration signs the account in as well.
                Assert.True(await accounts.RegisterAccount(new QRegisterAccountRequestModel { Email = email, Password = "first-pass", ConfirmPassword = "first-pass", FirstName = "Lee", LastName = "Reader", AgreeToTerms = true, Country = "GB" }));
                Assert.Equal(QAccountLoginStatus.LoggedIn, accounts.LoginStatus);
                Assert.Equal(accounts.TokenEndpointResponse.AccessToken, QContext.Container.Resolve<IQTokenStorage>().Load<QAccessTokenResponseModel>(TokenStorageKey).AccessToken);
                // From here on, messages go to alerts, which the TakeAlert calls below read.
                QTestApp.ShowMessagesInAlerts();

                Assert.False(await accounts.Login(PasswordLogin(email, "wrong-pass")));
                Assert.Equal("The user name or password is incorrect.", QTestApp.TakeAlert());

                Assert.True(await accounts.UpdateAccountDetails(new QUpdateAccountDetailsRequest { FirstName = "Lee", LastName = "Writer" }));
                Assert.Equal("Your account details have been updated.", QTestApp.TakeAlert());
                Assert.Equal("Writer", (await accounts.GetAccountDetails()).LastName);

                Assert.True(await accounts.ChangePassword(new QChangePasswordRequest { CurrentPassword = "first-pass", NewPassword = "second-pass", ConfirmationPassword = "second-pass" }));
                // The confirmation alert is read and dropped; only the call's result is checked
                // here.
                QTestApp.TakeAlert();
                // The old password is now refused, which shows the change reached the server.
                Assert.False(await accounts.Login(PasswordLogin(email, "first-pass")));
                QTestApp.TakeAlert();

                Assert.True(await accounts.UpdateConsentStatus(new QConsentFlags { IsDataConsentGiven = true, IsEmailConsentGiven = true }));
                // HasAgreedToEmail follows the email flag that was just sent.
                Assert.True(accounts.HasAgreedToEmail);

                await accounts.Logout(QLogoutOption.CurrentSession, false);
                Assert.Equal(QAccountLoginStatus.NotLoggedIn, accounts.LoginStatus);
                // After sign-out the token storage gives null for the key, so the saved token was
                // removed along with the session.
                Assert.Null(QContext.Container.Resolve<IQTokenStorage>().Load<QAccessTokenResponseModel>(TokenStorageKey));

                // Signing in with the new password shows it outlasted the sign-out, and gives
                // DeleteAccount a signed-in account to act on.
                Assert.True(await accounts.Login(PasswordLogin(email, "second-pass")));
                Assert.True(await accounts.DeleteAccount());
                Assert.Equal(QAccountLoginStatus.NotLoggedIn, accounts.LoginStatus);
                // After deletion the same credentials fail with the same message as a wrong
                // password.
                Assert.False(await accounts.Login(PasswordLogin(email, "second-pass")));
                Assert.Equal("The user name or password is incorrect.", QTestApp.TakeAlert());
            }
        }

        [Fact]
        public async Task AnExpiredAccessTokenIsRefreshedUntilTheRefreshTokenExpires()
        {
            // The access token's lifetime is set shorter than the refresh token's, so the test can
            // see both stages in turn: first a refreshable token, then one that needs a new login.
            using (var server = QdexServerProcess.Start("--token-lifetime", "1", "--refresh-token-lifetime", "3"))
            {
                QTestApp.Start(server);
                var accounts = QContext.AccountManager;
                Assert.True(await accounts.Login(PasswordLogin("author@company.example", "author-password")));
                var expiredToken = accounts.TokenEndpointResponse.AccessToken;
                // WaitFor polls the manager's own status until it reports that the access token
                // needs refreshing.
                await AnalyticsTests.WaitFor(() => Task.FromResult(accounts.LoginStatus == QAccountLoginStatus.AccessTokenNeedsRefreshing));

                await accounts.RefreshCurrentAccessToken();

                Assert.Equal(QAccountLoginStatus.LoggedIn, accounts.LoginStatus);
                // A new access token that the following details call is accepted with shows the
                // refresh worked.
                Assert.NotEqual(expiredToken, accounts.TokenEndpointResponse.AccessToken);
                Assert.Equal("Ada", (await accounts.GetAccountDetails()).FirstName);

                // Once the refresh token has expired too, only a new login helps.
                await AnalyticsTests.WaitFor(() => Task.FromResult(accounts.LoginStatus == QAccountLoginStatus.ExpiredRefreshToken));
                // The status starts at Success, so the assertion below passes only if the event
                // fires with LoginRequired; the handler is added after the first refresh, so only
                // the second one is seen.
                var status = QAccountRefreshTokenStatusCode.Success;
                accounts.OnRefreshTokenStatusChanged += (sender, e) => status = e.StatusCode;
                await accounts.RefreshCurrentAccessToken();
                Assert.Equal(QAccountRefreshTokenStatusCode.LoginRequired, status);
                // A refused refresh leaves the status at ExpiredRefreshToken rather than changing
                // it.
                Assert.Equal(QAccountLoginStatus.ExpiredRefreshToken, accounts.LoginStatus);

                // The server no longer knows the token: signing out here is forced, for the tests after.
                await accounts.Logout(QLogoutOption.CurrentSession, false, true);
            }
        }

        [Fact]
        public async Task TheSignInGoesWithImagesFromTheRepositoryAloneNotToOtherHosts()
        {
            using (var server = QdexServerProcess.Start())
            {
                QTestApp.Start(server);
                Assert.True(await QContext.AccountManager.Login(PasswordLogin("author@company.example", "author-password")));
                // A free loopback port where an HttpListener plays a host other than the
                // repository.
                var other = "http://127.0.0.1:" + QTestApp.FreeLoopbackPort() + "/";
                var listener = new System.Net.HttpListener();
                listener.Prefixes.Add(other);
                listener.Start();
                var signIns = new System.Collections.Concurrent.ConcurrentQueue<string>();
                // Serves exactly two requests, matching the two fetches below that go to the other
                // host, and records each request's Authorization header, or "none" when it has
                // none.
                var served = Task.Run(async () =>
                {
                    for (var i = 0; i < 2; i++)
                    {
                        var context = await listener.GetContextAsync();
                        signIns.Enqueue(context.Request.Headers["Authorization"] ?? "none");
                        context.Response.Close();
                    }
                });
                var images = QContext.Container.Resolve<IQImageClient>();
                // Each callback adds its source, and each TryTake waits up to 20000 ms for one, so
                // the four fetches run one after another.
                using (var done = new System.Collections.Concurrent.BlockingCollection<string>())
                {
                    // An image from the repository, then one from another host, through each of the
                    // image client's two ways of fetching.
                    images.GetImageCacheForImageSource(QHttpEndpoints.RepoUrl + "images/a.png", (source, response) => done.Add(source));
                    Assert.True(done.TryTake(out _, 20000));
                    images.GetImageCacheForImageSource(other + "b.png", (source, response) => done.Add(source));
                    Assert.True(done.TryTake(out _, 20000));
                    images.GetImageDataForImageSource(QHttpEndpoints.RepoUrl + "images/a.png", (source, response) => done.Add(source));
                    Assert.True(done.TryTake(out _, 20000));
                    images.GetImageDataForImageSource(other + "c.png", (source, response) => done.Add(source));
                    Assert.True(done.TryTake(out _, 20000));
                }
                // Awaiting the listener task makes sure both requests arrived before their headers
                // are compared.
                await served;
                listener.Stop();
                Assert.Equal(new[] { "none", "none" }, signIns);
                await QContext.AccountManager.Logout(QLogoutOption.CurrentSession, false);
            }
        }

        /// <summary>
        /// Builds a password sign-in from the user name and password.
        /// </summary>
        internal static QAccessTokenRequestModel PasswordLogin(string email, string password)
        {
            var model = new QAccessTokenRequestModel();
            model.UserName = email;
            model.Password = password;
            return model;
        }
    }
}
