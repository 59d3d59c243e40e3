using System;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Communications;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The custom server setting of the settings screen, through the app's endpoint manager.
    /// </summary>
    [Collection("Platform")]
    public class ServerSettingTests
    {
        [Fact]
        public async Task ACustomServerTakesTheNextRequestsAndIsKeptInTheAppState()
        {
            using (var server = QdexServerProcess.Start())
            {
                QTestApp.Start(server);
                var accounts = QContext.AccountManager;
                // Signed out, whatever an earlier test left, so the change logs nobody out.
                await accounts.Logout(QLogoutOption.CurrentSession, false, true);
                // From here on the requests follow the app's own server setting.
                QHttpEndpoints.RepoUrl = null;
                var endpoints = QContext.EndpointManager;

                Assert.NotEqual(server.Url, endpoints.CurrentEndpoint);

                Assert.True(endpoints.ChangeToCustom(server.Url));
                Assert.True(await accounts.Login(AccountTests.PasswordLogin("author@company.example", "author-password")));
                var kept = StateTests.LocalCopy(QContext.StateManager);
                Assert.Equal(QManageEndpointType.Custom, kept.CurrentManageEndpointType);
                Assert.Equal(server.Url, kept.CurrentManageEndpoint);

                Assert.Throws<ArgumentException>(() => endpoints.ChangeToCustom("qdex server"));
                Assert.Equal(server.Url, endpoints.CurrentEndpoint);
                Assert.Equal(server.Url, StateTests.LocalCopy(QContext.StateManager).CurrentManageEndpoint);

                // Signing out wipes the app state, and the setting with it, for the tests after.
                await accounts.Logout(QLogoutOption.CurrentSession, false);
            }
        }
    }
}
