/*
 * The tests start the app on the host with HostSession, drive it with text commands such as menu,
 * tap, type, back and wait, and check the screen text printed after each one. Do drops the echoed
 * input lines from a reply, DoUntil waits for a text and asserts that it appeared, WaitUntilGone
 * polls until a text has gone, and LogIn chains these steps on the login screen. Each host test
 * writes the host transcript to the test output in a finally block. One test instead drives an
 * activity directly through Device and QContext, and two helpers call the server over HTTP as a
 * second device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Android.Host;
using Android.Support.V7.App;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Play.Droid.Activities;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The account screens (log in, forgot password, terms, register, account details, options, log
    /// out, delete) driven on the host as a user drives them, against the backend stand-in.
    /// </summary>
    [Collection("Platform")]
    public class AccountScreenTests
    {
        /// <summary>
        /// Receives each host transcript, so the transcript is reported with the test's result.
        /// </summary>
        private readonly ITestOutputHelper output;

        public AccountScreenTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void LogInAfterAWrongPasswordAndAForgottenOneThenDeclineAndAcceptTheTerms()
        {
            // This accounts file goes to the host with --accounts, and the later steps need it to
            // hold an account that logs in with consent-later but has not yet consented to the
            // terms.
            var accounts = Path.Combine(AppContext.BaseDirectory, "Data", "Accounts", "without-consent.json");
            using (var host = HostSession.Start("--accounts", accounts))
            {
                // The finally block writes the transcript even when an assertion throws, so the
                // screens of a failing run are kept.
                try
                {
                    Do(host, "menu Settings");
                    // The login button has no rule of its own: it is enabled from the start.
                    Assert.Contains("Button login_activity_login_button \"Log In\"" + Environment.NewLine, Do(host, "tap \"Log In\""));
                    Do(host, "type login_activity_email_edit_text_view nora@school.example");
                    Do(host, "type login_activity_password_edit_text_view wrong-password");
                    // DoUntil and not Do, because the error only appears after the app has run on,
                    // not on the screen printed straight after the tap.
                    DoUntil(host, "tap login_activity_login_button", "The user name or password is incorrect.");
                    // Dismissing the error must leave the login screen in front, which the printed
                    // screen shows on its activity line.
                    Assert.Contains("activity QLoginActivity", Do(host, "tap OK"));

                    Do(host, "tap \"Forgot your password?\"");
                    // An empty email is refused before any request, with the required-field
                    // message.
                    DoUntil(host, "tap forgot_password_activity_reset_password_button", "The Email field is required.");
                    Do(host, "tap OK");
                    Do(host, "type forgot_password_activity_email_edit_text_view nora@school.example");
                    // With an email filled in, the reply is the same neutral message whether or
                    // not the account exists.
                    DoUntil(host, "tap forgot_password_activity_reset_password_button", "If an account exists for this email address, a link to reset its password has been sent to it.");
                    Assert.Contains("activity QLoginActivity", Do(host, "tap OK"));

                    // Nora has not given her consent: the terms come first; declining them logs out.
                    Do(host, "type login_activity_password_edit_text_view consent-later");
                    // With this password the terms screen appears instead of the settings, and its
                    // Agree button starts disabled.
                    var terms = DoUntil(host, "tap login_activity_login_button", "Terms and Conditions");
                    Assert.Contains("Button terms_agree_button \"Agree\" (disabled)", terms);
                    Do(host, "tap terms_cancel_button");
                    // After declining and confirming with OK, the settings are back in their
                    // logged-out form, with Log In and Create Account.
                    Assert.Contains("TextView settings_list_cell_title \"Log In\"", DoUntil(host, "tap OK", "Create Account"));

                    // Here the LogIn helper waits for the Agree button, so it ends on the terms
                    // screen again.
                    LogIn(host, "nora@school.example", "consent-later", "Agree");
                    Do(host, "tap terms_agree_checkbox");
                    Do(host, "tap terms_privacy_policy_checkbox");
                    // The Agree button is enabled only once all three boxes are ticked: after the
                    // third tap its line ends right after the quoted label, with no disabled mark.
                    Assert.Contains("Button terms_agree_button \"Agree\"" + Environment.NewLine, Do(host, "tap terms_age_checkbox"));
                    // Agreeing completes the sign-in, and the settings show the log-out entry for
                    // the account.
                    DoUntil(host, "tap terms_agree_button", "Log out nora@school.example");
                    Assert.Contains("\"Damping in Second-Order Systems\"", DoUntil(host, "back", "Damping in Second-Order Systems"));

                    // Signed in with her consent sent, she is not asked again.
                    Do(host, "menu Settings");
                    Do(host, "tap \"Log out nora@school.example\"");
                    // This second login waits for the log-out entry, so the terms screen is not
                    // shown this time.
                    LogIn(host, "nora@school.example", "consent-later", "Log out nora@school.example");
                    Do(host, "tap \"Log out nora@school.example\"");
                }
                finally
                {
                    output.WriteLine(host.Transcript);
                }
            }
        }

        [Fact]
        public void RegisterThenChangeTheNameThePasswordAndTheOptions()
        {
            // Started with no accounts file, the host has an account whose email the register step
            // later finds already taken.
            using (var host = HostSession.Start())
            {
                try
                {
                    Do(host, "menu Settings");
                    // Register starts disabled and stays so until all three boxes are ticked.
                    Assert.Contains("Button register_account_activity_register_button \"Register\" (disabled)", Do(host, "tap \"Create Account\""));
                    Do(host, "type register_account_activity_email_edit_text_view demo@company.example");
                    Do(host, "type register_account_activity_password_edit_text_view first-pass");
                    // The confirmation differs from the password by one letter, so the first
                    // submit fails on the mismatch.
                    Do(host, "type register_account_activity_confirm_password_edit_text_view frist-pass");
                    Do(host, "type register_account_activity_first_name_edit_text_view Grace");
                    Do(host, "type register_account_activity_last_name_edit_text_view Hopper");
                    Do(host, "tap register_terms_agree_checkbox");
                    // Two boxes of three still leave Register disabled.
                    Assert.Contains("\"Register\" (disabled)", Do(host, "tap register_terms_privacy_policy_checkbox"));
                    Assert.Contains("Button register_account_activity_register_button \"Register\"" + Environment.NewLine, Do(host, "tap register_terms_age_checkbox"));
                    // Each error is dismissed with OK before the field is typed again; the test
                    // relies on type replacing the field's text.
                    DoUntil(host, "tap register_account_activity_register_button", "The password and confirmation password do not match.");
                    Do(host, "tap OK");
                    Do(host, "type register_account_activity_confirm_password_edit_text_view first-pass");
                    // With matching passwords, the next refusal is the email that is already in
                    // use.
                    DoUntil(host, "tap register_account_activity_register_button", "Email 'demo@company.example' is already taken.");
                    Do(host, "tap OK");
                    Do(host, "type register_account_activity_email_edit_text_view grace@school.example");
                    // A fresh email registers and signs in at once, since the log-out entry shows.
                    DoUntil(host, "tap register_account_activity_register_button", "Log out grace@school.example");

                    // The name tab reads and saves the names.
                    var names = DoUntil(host, "tap \"Manage Profile\"", "Grace");
                    Assert.Contains("EditText account_details_update_name_last_name_edit_text_view \"Hopper\"", names);
                    Do(host, "type account_details_update_name_first_name_edit_text_view Amazing");
                    DoUntil(host, "menu Done", "Your account details have been updated.");
                    Do(host, "tap OK");
                    // Reopening the profile must show the new first name, so it was saved and read
                    // back.
                    DoUntil(host, "tap \"Manage Profile\"", "Amazing");

                    // The password tab: a mismatched confirmation is refused, then the change is made.
                    Do(host, "tap Password");
                    Do(host, "type account_details_change_password_current_password_edit_text_view first-pass");
                    Do(host, "type account_details_change_password_new_password_edit_text_view second-pass");
                    Do(host, "type account_details_change_password_confirm_new_password_edit_text_view second-past");
                    // A mismatched confirmation is refused with its own message, and nothing is
                    // changed.
                    DoUntil(host, "menu Done", "The new password and confirmation password do not match.");
                    Do(host, "tap OK");
                    Do(host, "type account_details_change_password_confirm_new_password_edit_text_view second-pass");
                    DoUntil(host, "menu Done", "Your password has been changed.");
                    Do(host, "tap OK");

                    // Each switch is kept in the app state: the options read the same when opened again.
                    var switches = new[] { "Send me news and updates by email", "Show debug messages", "Show feedback debug messages", "Upload usage data over a mobile connection", "Send anonymous usage data" };
                    var options = Do(host, "tap Options");
                    // Each state is recorded before the taps, because the test only checks that
                    // each one flipped: states of on, off, off, on, off before must read off, on,
                    // on, off, on when reopened.
                    var before = switches.Select(title => IsOn(options, title)).ToList();
                    foreach (var title in switches)
                    {
                        Do(host, "tap \"" + title + "\"");
                    }
                    Do(host, "back");
                    options = Do(host, "tap Options");
                    Assert.Equal(before.Select(on => !on), switches.Select(title => IsOn(options, title)));
                    // The options also show one switch with an empty title that is off and
                    // disabled.
                    Assert.Contains("Switch settings_list_cell_switch [ ] \"\" (disabled)", options);
                    Do(host, "back");

                    // The new password logs in, and the email choice came back from the server.
                    Do(host, "tap \"Log out grace@school.example\"");
                    // Logging in with the changed password proves the password tab's change took
                    // effect.
                    LogIn(host, "grace@school.example", "second-pass", "Log out grace@school.example");
                    // The news switch must read on after a fresh login, so its value has to come
                    // from the account and not from the screen left behind.
                    Assert.True(IsOn(Do(host, "tap Options"), "Send me news and updates by email"));
                    Do(host, "back");
                    Do(host, "tap \"Log out grace@school.example\"");
                }
                finally
                {
                    output.WriteLine(host.Transcript);
                }
            }
        }

        [Fact]
        public async Task ManageProfileKeepsTheTypedNameWhenTheUserComesBackFromAnotherApp()
        {
            // This test runs without the host so that it can reach the activity's views directly.
            using (var server = QdexServerProcess.Start())
            {
                QTestApp.Start(server);
                Assert.True(await QContext.AccountManager.Login(AccountTests.PasswordLogin("author@company.example", "author-password")));
                Device.Start(typeof(QAccountDetailsActivity));
                var email = (TextView)Device.FindViews("account_details_update_name_email_text_view").Single();
                var firstName = (EditText)Device.FindViews("account_details_update_name_first_name_edit_text_view").Single();
                // The UI loop is run until the email from the server is shown, so the edit is made
                // after the first load of the account details.
                Assert.True(QTestApp.RunUiLoopUntil(() => email.Text == "author@company.example"));
                Device.TypeText(firstName, "Edited");

                // Another app comes to the front, and the user comes back to the screen, whose
                // stored names answer on the loopback well within two seconds.
                Device.Start(typeof(AppCompatActivity)).Finish();
                // Runs the UI loop for two seconds, waiting up to 50 ms for UI work between
                // rounds, so a reload started on return has time to reach the field.
                for (var until = DateTime.UtcNow.AddSeconds(2); DateTime.UtcNow < until; Device.WaitForUiWork(TimeSpan.FromMilliseconds(50)))
                {
                    Device.RunUiLoop();
                }
                Assert.IsType<QAccountDetailsActivity>(Device.CurrentActivity);
                // The screen must still be in front and the typed name kept.
                Assert.Equal("Edited", firstName.Text);
                // Logs out, so the next test in the Platform collection does not start signed in.
                await QContext.AccountManager.Logout(QLogoutOption.CurrentSession, false);
            }
        }

        [Fact]
        public void EachLogOutOptionThenDeleteTheAccount()
        {
            using (var host = HostSession.Start())
            {
                try
                {
                    Do(host, "menu Settings");
                    LogIn(host, "author@company.example", "author-password", "Log out author@company.example");
                    // A second token from the server stands for another device; a 200 answer
                    // proves it works before any log-out.
                    var otherDevice = SignIn(host.Server.Url, "author@company.example", "author-password");
                    Assert.Equal(HttpStatusCode.OK, AccountInfo(host.Server.Url, otherDevice));

                    // All other sessions end; this one stays signed in.
                    Do(host, "tap \"More Log Out Options\"");
                    Do(host, "tap \"Log out of all other devices\"");
                    Do(host, "menu LOGOUT");
                    var settings = DoUntil(host, "back", "You have been logged out of your other sessions.");
                    Assert.Contains("\"Log out author@company.example\"", settings);
                    // After logging out of other sessions, that token gets 401 while this device
                    // stays signed in.
                    Assert.Equal(HttpStatusCode.Unauthorized, AccountInfo(host.Server.Url, otherDevice));

                    // The other options end this device's session too.
                    foreach (var option in new[] { "Log out of this device", "Log out of qdex Play on all devices", "Log out everywhere" })
                    {
                        // The first option runs on the session left from before; each later one
                        // needs a fresh login, because every option in this loop ends this
                        // device's session.
                        if (option != "Log out of this device")
                        {
                            LogIn(host, "author@company.example", "author-password", "Log out author@company.example");
                        }
                        Do(host, "tap \"More Log Out Options\"");
                        Do(host, "tap \"" + option + "\"");
                        Do(host, "menu LOGOUT");
                        // Each option must end at the settings with Log In shown again.
                        Assert.Contains("\"Log In\"", DoUntil(host, "back", "You have been logged out."));
                    }

                    // The account is deleted after the warning and the confirmation.
                    LogIn(host, "author@company.example", "author-password", "Log out author@company.example");
                    Do(host, "tap \"Delete Account\"");
                    // Tapping this must open the confirmation screen.
                    Assert.Contains("activity QDeleteAccountConfirmationActivity", Do(host, "tap \"Delete Account#2\""));
                    // Deleting signs the device out, so the settings offer Create Account.
                    DoUntil(host, "tap \"Delete Anyway\"", "Create Account");
                    Do(host, "back");
                    // The module list drops that module only once it refreshes, so WaitUntilGone
                    // polls for it, and the public heading stays.
                    Assert.Contains("\"Public Learning Modules\"", WaitUntilGone(host, "Damping in Second-Order Systems"));
                    Do(host, "menu Settings");
                    // Logging in with the deleted account now gets the wrong-credentials error.
                    LogIn(host, "author@company.example", "author-password", "The user name or password is incorrect.");
                    Assert.Contains("activity QLoginActivity", Do(host, "tap OK"));
                }
                finally
                {
                    output.WriteLine(host.Transcript);
                }
            }
        }

        /// <summary>
        /// Sends a line of input and gives the screen printed after it, without the input lines.
        /// </summary>
        internal static string Do(HostSession host, string line)
        {
            // Lines beginning with "> " are dropped and the rest are joined again with
            // Environment.NewLine: a reply of "> tap OK" followed by "activity QLoginActivity"
            // gives "activity QLoginActivity". Assertions that look for a label followed by
            // Environment.NewLine depend on this separator.
            return string.Join(Environment.NewLine, host.Send(line).Split(new[] { Environment.NewLine }, StringSplitOptions.None).Where(l => !l.StartsWith("> ", StringComparison.Ordinal)));
        }

        /// <summary>
        /// Sends a line of input, then lets the app run until a view shows the text, which it must.
        /// </summary>
        internal static string DoUntil(HostSession host, string line, string shown)
        {
            host.Send(line);
            // The host's wait command waits for the text; a reply containing "is not shown" is
            // treated as a failure.
            var screen = Do(host, "wait \"" + shown + "\"");
            Assert.DoesNotContain("is not shown", screen);
            // The quotes make the text match a view's whole quoted text, not part of a longer one.
            Assert.Contains("\"" + shown + "\"", screen);
            return screen;
        }

        /// <summary>
        /// Lets the app run until no view shows the text any more (30 s at most), and gives the screen.
        /// </summary>
        internal static string WaitUntilGone(HostSession host, string text)
        {
            // The first half-second wait and up to 60 more, about 30 s, stopping as soon as the
            // text no longer appears in quotes.
            var screen = Do(host, "wait 0.5");
            for (var waited = 0; waited < 60 && screen.Contains("\"" + text + "\""); waited++)
            {
                screen = Do(host, "wait 0.5");
            }
            Assert.DoesNotContain("\"" + text + "\"", screen);
            return screen;
        }

        /// <summary>
        /// From the settings, the login screen: the email and password typed, and the login tapped,
        /// until the text is shown.
        /// </summary>
        internal static string LogIn(HostSession host, string email, string password, string shown)
        {
            // Starts from the settings; shown may be the log-out entry, the terms screen's button
            // or an error message, depending on the account.
            Do(host, "tap \"Log In\"");
            Do(host, "type login_activity_email_edit_text_view " + email);
            Do(host, "type login_activity_password_edit_text_view " + password);
            return DoUntil(host, "tap login_activity_login_button", shown);
        }

        /// <summary>
        /// Whether the switch under the title on the screen is on.
        /// </summary>
        private static bool IsOn(string screen, string title)
        {
            var lines = screen.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Takes the first line that ends with the quoted title; the switch is printed on the
            // next line, with [x] when on and [ ] when off.
            var at = Array.FindIndex(lines, l => l.EndsWith("\"" + title + "\"", StringComparison.Ordinal));
            return lines[at + 1].Contains("[x]");
        }

        /// <summary>
        /// A sign-in from another device: the access token the server gives for the password.
        /// </summary>
        private static string SignIn(string server, string email, string password)
        {
            using (var client = new HttpClient())
            {
                // A password-grant form posted to the server's Token path; the access_token is
                // read from the JSON answer.
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "password" }, { "UserName", email }, { "Password", password } });
                var answer = client.PostAsync(server + "Token", form).Result;
                return (string)JObject.Parse(answer.Content.ReadAsStringAsync().Result)["access_token"];
            }
        }

        private static HttpStatusCode AccountInfo(string server, string accessToken)
        {
            using (var client = new HttpClient())
            {
                // Sends the token as a Bearer header and returns only the status code, which the
                // caller compares with 200 or 401.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                return client.GetAsync(server + "api/v2/account/info").Result.StatusCode;
            }
        }
    }
}
