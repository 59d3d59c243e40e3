/*
 * Drives the app's settings screen from the library's menu on a host session and checks the screen
 * text that the imported helpers return after each command. One test walks the signed-out and
 * signed-in entries and opens each linked page. The other taps the version header ten times to
 * reveal the developer section, then switches the server between a refused address, the session's
 * own server and a second server process with an empty modules directory. Both tests write the
 * host's transcript to the test output in a finally block, so a failing run still leaves its log.
 */
using System;
using System.IO;
using Cyvator.qdex.Play.Droid;
using Xunit;
using Xunit.Abstractions;
using static Cyvatorqdex.Tests.AccountScreenTests;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The settings screen, opened from the library's menu on the host, as a user uses it.
    /// </summary>
    [Collection("Platform")]
    public class SettingsTests
    {
        /// <summary>
        /// The expected header is built from the assembly version of QLibraryActivity, so it
        /// follows whatever version the build stamps; both tests also use it as the label to tap.
        /// </summary>
        private static readonly string VersionHeader = "qdex Play Version " + typeof(QLibraryActivity).Assembly.GetName().Version;

        private readonly ITestOutputHelper output;

        public SettingsTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void TheSettingsShowTheSectionsOfTheUserAboutAndTheWebPages()
        {
            using (var host = HostSession.Start())
            {
                try
                {
                    var signedOut = Do(host, "menu Settings");
                    foreach (var entry in new[] { "qdex Account", "Create Account", "Log In", VersionHeader, "About qdex", "Technical Support", "Privacy Policy", "Attributions" })
                    {
                        // Wrapping each entry in quotes matches a whole label, so a shorter entry
                        // such as Log In can't match inside a longer label.
                        Assert.Contains("\"" + entry + "\"", signedOut);
                    }

                    // Each linked page is closed with back so the next tap starts from the
                    // settings list again.
                    Assert.Contains("activity QAboutqdexActivity", Do(host, "tap \"About qdex\""));
                    Do(host, "back");
                    Assert.Contains("WebView page https://manage.example/support", Do(host, "tap \"Technical Support\""));
                    Do(host, "back");
                    Assert.Contains("WebView page file:///android_asset/attributions.html \"Attributions\"", Do(host, "tap Attributions"));
                    Do(host, "back");

                    var signedIn = LogIn(host, "demo@company.example", "PASSWORD_PLACEHOLDER_2", "Log out demo@company.example");
                    foreach (var entry in new[] { "More Log Out Options", "Manage Profile", "Options", "Delete Account", "About qdex" })
                    {
                        Assert.Contains("\"" + entry + "\"", signedIn);
                    }
                    // Signing in must replace the Log In entry, not just add the account entries
                    // beside it.
                    Assert.DoesNotContain("\"Log In\"", signedIn);
                    DoUntil(host, "tap \"Log out demo@company.example\"", "Log In");
                }
                finally
                {
                    // This runs before the using block disposes the host, so the transcript is
                    // still readable.
                    output.WriteLine(host.Transcript);
                }
            }
        }

        [Fact]
        public void TenTapsOnTheVersionShowTheDeveloperSectionThatChangesTheServer()
        {
            // The GUID in N format gives 32 hex digits with no hyphens, so each run gets its own
            // new, empty directory; it is later passed to the second server as its modules
            // directory.
            var noModules = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "qdex-no-modules-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var host = HostSession.StartUnpointed())
            using (var other = QdexServerProcess.Start("--modules", noModules))
            {
                try
                {
                    Do(host, "menu Settings");
                    // Taps 1 to 4 check nothing; tap 5 must show the prompt, which is dismissed
                    // with OK before taps 6 to 10 continue.
                    for (var tap = 1; tap <= 10; tap++)
                    {
                        var screen = Do(host, "tap \"" + VersionHeader + "\"");
                        if (tap == 5)
                        {
                            Assert.Contains("A few more taps will change the developer settings.", screen);
                            // The prompt at tap 5 only warns, so the Developer section must not
                            // appear yet.
                            Assert.DoesNotContain("Developer", Do(host, "tap OK"));
                        }
                    }
                    Assert.Contains("The developer settings have been changed.", host.Screen);
                    var developer = Do(host, "tap OK");
                    Assert.Contains("\"Developer\"", developer);
                    // Downloading all modules stays off, as the code sets it.
                    Assert.Contains("Button settings_list_cell_button \"Download All\" (disabled)", developer);
                    Assert.Contains("Button settings_list_cell_button \"Default\" (disabled)", developer);

                    // A malformed address is refused; the session's server is taken.
                    Do(host, "tap settings_list_cell_switch#2");
                    Do(host, "tap Default");
                    Do(host, "menu Custom");
                    Do(host, "type URL \"http://no such host/\"");
                    DoUntil(host, "tap OK", "http://no such host/ is not a valid URI");
                    // The line break right after Default means no (disabled) suffix follows, so
                    // the refused address leaves the button enabled and still on Default.
                    Assert.Contains("Button settings_list_cell_button \"Default\"" + Environment.NewLine, Do(host, "tap OK"));
                    Do(host, "tap Default");
                    Do(host, "menu Custom");
                    Do(host, "type URL " + host.Server.Url);
                    Assert.Contains("Button settings_list_cell_button \"Custom\"", Do(host, "tap OK"));
                    DoUntil(host, "back", "Public Learning Modules");

                    // Signed in there, the move to another server signs out and reads its library.
                    Do(host, "menu Settings");
                    LogIn(host, "demo@company.example", "PASSWORD_PLACEHOLDER_2", "Log out demo@company.example");
                    Do(host, "tap Custom");
                    Do(host, "menu Custom");
                    Do(host, "type " + host.Server.Url + " " + other.Url);
                    Assert.Contains("\"Log In\"", DoUntil(host, "tap OK", "You have been logged out."));
                    Do(host, "back");
                    // The second server has an empty modules directory, so the public modules
                    // disappear and the welcome text shows instead.
                    Assert.Contains("\"Welcome to qdex\"", WaitUntilGone(host, "Public Learning Modules"));

                    // Back to the server the app's settings name.
                    Do(host, "menu Settings");
                    Do(host, "tap Custom");
                    // Choosing Default from the menu brings the button back to Default, leaving
                    // the session on the server the app's settings name.
                    Assert.Contains("Button settings_list_cell_button \"Default\"", Do(host, "menu Default"));
                }
                finally
                {
                    output.WriteLine(host.Transcript);
                }
            }
            // This runs after both using blocks have disposed the server process; passing true
            // also removes anything inside the directory.
            Directory.Delete(noModules, true);
        }
    }
}
