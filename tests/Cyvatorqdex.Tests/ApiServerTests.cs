using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Play.Core.Services.Classes;
using Cyvator.qdex.Play.Core.Services.Interfaces;
using Newtonsoft.Json;
using Unity;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The app's debug API server, started as the library screen starts it when the feature toggle
    /// is on (the toggle is a constant that a developer turns on in the source).
    /// </summary>
    [Collection("Platform")]
    public class ApiServerTests
    {
        [Fact]
        public async Task TheDebugApiServerAnswersOnTheLoopback()
        {
            using (var server = QdexServerProcess.Start())
            using (var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + QApiServer.port + "/") })
            {
                QTestApp.Start(server);
                var accounts = QContext.AccountManager;
                var login = AccountTests.PasswordLogin("author@company.example", "author-password");
                Assert.True(await accounts.Login(login));
                // The first sign-in's token response is kept so that it can be posted back later.
                var token = accounts.TokenEndpointResponse;
                // Signed in again: the posted token is to replace this sign-in.
                Assert.True(await accounts.Login(login));

                var apiServer = QContext.Container.Resolve<IQApiServer>();
                apiServer.Start();
                try
                {
                    Assert.Equal(QContext.Device.ApplicationName + " " + QContext.Device.ApplicationVersion, await client.GetStringAsync(""));
                    // The token is serialized with Json.NET; the details call and the
                    // access_token/ read that follow show the posted token is now in use.
                    var posted = await client.PostAsync("access_token/", new StringContent(JsonConvert.SerializeObject(token), Encoding.UTF8, "application/json"));
                    Assert.Equal(HttpStatusCode.OK, posted.StatusCode);
                    Assert.Equal("Ada", (await accounts.GetAccountDetails()).FirstName);
                    Assert.Equal("LoggedIn", await client.GetStringAsync("login_status/"));
                    Assert.Equal(token.AccessToken, JsonConvert.DeserializeObject<QAccessTokenResponseModel>(await client.GetStringAsync("access_token/")).AccessToken);
                    // The server answers on the loopback alone: another device on the network reaches no route.
                    foreach (var address in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().SelectMany(x => x.GetIPProperties().UnicastAddresses.Select(a => a.Address)))
                    {
                        // Only non-loopback IPv4 addresses are tried; on a machine without any,
                        // the loop checks nothing.
                        if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                        {
                            await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStringAsync("http://" + address + ":" + QApiServer.port + "/access_token/"));
                        }
                    }

                    posted = await client.PostAsync("display_notification/", new StringContent("Sent through the debug API", Encoding.UTF8, "text/plain"));
                    Assert.Equal(HttpStatusCode.OK, posted.StatusCode);
                    // RunUiLoopUntil runs the UI loop until the screen text contains the message.
                    Assert.True(QTestApp.RunUiLoopUntil(() => Android.Host.Device.PeekScreen().Contains("Sent through the debug API")));

                    var refused = await client.PostAsync("display_notification/", new StringContent("{}", Encoding.UTF8, "application/json"));
                    // A JSON body is refused with 400, while the plain-text body above was
                    // accepted.
                    Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                    await accounts.Logout(QLogoutOption.CurrentSession, false);
                }
                finally
                {
                    apiServer.Stop();
                }
            }
        }
    }
}
