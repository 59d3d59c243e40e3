using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.State;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The app state through the app's state manager: on the device, and on the server for a
    /// signed-in account.
    /// </summary>
    [Collection("Platform")]
    public class StateTests
    {
        private const string Email = "author@company.example";
        private const string Password = "author-password";

        [Fact]
        public async Task TheAppStateIsKeptLocallyAndOnTheServerAndTheNewerCopyWins()
        {
            using (var server = QdexServerProcess.Start())
            {
                QTestApp.Start(server);
                var accounts = QContext.AccountManager;
                var states = QContext.StateManager;
                // Signed out, whatever an earlier test left.
                await accounts.Logout(QLogoutOption.CurrentSession, false, true);

                // Saved on the device while signed out, sent to the server at sign-in.
                var state = states.CurrentAppState;
                state.PreferredLocale = "fr-FR";
                states.SaveAppState(state);
                Assert.Equal("fr-FR", LocalCopy(states).PreferredLocale);
                Assert.True(await accounts.Login(AccountTests.PasswordLogin(Email, Password)));
                var sent = await WaitForServerCopy(server, "fr-FR");

                // Another device of the account saves a newer copy; the next sign-in takes it.
                await PostServerCopy(server, new QAppState { PreferredLocale = "de-DE", DateSynchronized = sent.DateSynchronized.AddMinutes(1) });
                await accounts.Logout(QLogoutOption.CurrentSession, false);
                Assert.NotEqual("de-DE", states.CurrentAppState.PreferredLocale);
                Assert.True(await accounts.Login(AccountTests.PasswordLogin(Email, Password)));
                Assert.Equal("de-DE", states.CurrentAppState.PreferredLocale);
                Assert.Equal("de-DE", LocalCopy(states).PreferredLocale);

                // Signing out wipes the app state on the device, for the tests after.
                await accounts.Logout(QLogoutOption.CurrentSession, false);
            }
        }

        /// <summary>
        /// The app state as the app keeps it in its file on the device.
        /// </summary>
        internal static QAppState LocalCopy(IQStateManager states)
        {
            return JsonConvert.DeserializeObject<QAppState>(File.ReadAllText(Path.Combine(states.FullStateFolderPath, "app_state.json")));
        }

        /// <summary>
        /// The server's copy for the signed-in account, once it holds the given locale: the app
        /// sends it in the background.
        /// </summary>
        private static async Task<QAppState> WaitForServerCopy(QdexServerProcess server, string preferredLocale)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                using (var client = AccountClient())
                {
                    var data = JObject.Parse(await client.GetStringAsync(server.Url + QHttpEndpoints.ClientAppStateRelativeUrl))["data"];
                    var copy = data["StateObject"].Type == JTokenType.String ? JsonConvert.DeserializeObject<QAppState>((string)data["StateObject"]) : null;
                    if (copy != null && copy.PreferredLocale == preferredLocale)
                    {
                        return copy;
                    }
                }
                Assert.True(DateTime.UtcNow < deadline, "the server never got the app state");
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Saves a copy on the server as the account's other device would.
        /// </summary>
        private static async Task PostServerCopy(QdexServerProcess server, QAppState copy)
        {
            var request = new QSaveAppStateRequest { StateObject = JsonConvert.SerializeObject(copy), DateSynchronized = copy.DateSynchronized };
            using (var client = AccountClient())
            {
                var response = await client.PostAsync(server.Url + QHttpEndpoints.ClientAppStateRelativeUrl, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
            }
        }

        private static HttpClient AccountClient()
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", QContext.AccountManager.TokenEndpointResponse.AccessToken);
            return client;
        }
    }
}
