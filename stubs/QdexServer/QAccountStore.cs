// Stands in for the app's backend: this file is its account service and sign-in, keeping the accounts,
// the sign-in sessions (one refresh token each) and their access tokens in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyvator.qdex.Stubs.QdexServer
{
    internal class QAccount
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Country { get; set; }

        public byte[] PasswordSalt { get; set; }

        public byte[] PasswordHash { get; set; }

        public bool IsEmailConfirmed { get; set; }

        public bool IsAuthor { get; set; }

        /// <summary>
        /// A shared account (such as the app's automatic sign-in accounts) whose details, password
        /// and existence can't be changed by whoever signs in with it.
        /// </summary>
        public bool IsLocked { get; set; }

        public bool IsDataConsentGiven { get; set; }

        public DateTime? DateDataConsentChanged { get; set; }

        public bool IsEmailConsentGiven { get; set; }

        public DateTime? DateEmailConsentChanged { get; set; }
    }

    /// <summary>
    /// One sign-in: its refresh token and the application that asked for it.
    /// </summary>
    internal class QSignInSession
    {
        public Guid RefreshTokenId { get; set; }

        public Guid AccountId { get; set; }

        public string ClientId { get; set; }

        public DateTime IssuedUtc { get; set; }

        public DateTime ExpiresUtc { get; set; }
    }

    internal class QAccessToken
    {
        public Guid RefreshTokenId { get; set; }

        public DateTime ExpiresUtc { get; set; }
    }

    /// <summary>
    /// Who sent a request with a valid access token.
    /// </summary>
    internal class QCaller
    {
        public QAccount Account { get; set; }

        public QSignInSession Session { get; set; }
    }

    internal class QAccountStore
    {
        private const int MinimumPasswordLength = 6;
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private readonly object sync = new object();
        private readonly QServerOptions options;
        /// <summary>
        /// All accounts, sessions and tokens live only in memory. AccountsFile is read once, in the
        /// constructor, and never written, so a restart loses every registration, change and
        /// deletion.
        /// </summary>
        private readonly Dictionary<Guid, QAccount> accounts = new Dictionary<Guid, QAccount>();
        private readonly Dictionary<Guid, QSignInSession> sessions = new Dictionary<Guid, QSignInSession>();
        private readonly Dictionary<string, QAccessToken> accessTokens = new Dictionary<string, QAccessToken>(StringComparer.Ordinal);

        public QAccountStore(QServerOptions options)
        {
            this.options = options;
            if (File.Exists(options.AccountsFile))
            {
                foreach (JObject seed in JArray.Parse(File.ReadAllText(options.AccountsFile)))
                {
                    var account = new QAccount
                    {
                        Id = seed["Id"] != null ? Guid.Parse((string)seed["Id"]) : Guid.NewGuid(),
                        Email = (string)seed["Email"],
                        FirstName = (string)seed["FirstName"],
                        LastName = (string)seed["LastName"],
                        Country = (string)seed["Country"],
                        IsEmailConfirmed = (bool?)seed["IsEmailConfirmed"] ?? false,
                        IsAuthor = (bool?)seed["IsAuthor"] ?? false,
                        IsLocked = (bool?)seed["IsLocked"] ?? false,
                        IsDataConsentGiven = (bool?)seed["IsDataConsentGiven"] ?? false,
                        IsEmailConsentGiven = (bool?)seed["IsEmailConsentGiven"] ?? false,
                    };
                    SetPassword(account, (string)seed["Password"]);
                    accounts[account.Id] = account;
                }
            }
        }

        #region Sign-in

        /// <summary>
        /// POST Token, form-encoded: grant_type=password with UserName and Password, or
        /// grant_type=refresh_token with refresh_token (the token's Id, or the token as the
        /// sign-in answer gave it).
        /// </summary>
        public QReply Token(Dictionary<string, string> form, string application)
        {
            string grantType;
            form.TryGetValue("grant_type", out grantType);
            lock (sync)
            {
                if (grantType == "password")
                {
                    string userName, password;
                    form.TryGetValue("UserName", out userName);
                    form.TryGetValue("Password", out password);
                    var account = FindByEmail(userName);
                    if (account == null || password == null || !CheckPassword(account, password))
                    {
                        return QReply.Error(400, "invalid_grant", "The user name or password is incorrect.");
                    }
                    string clientId;
                    form.TryGetValue("client_id", out clientId);
                    var now = DateTime.UtcNow;
                    var session = new QSignInSession
                    {
                        RefreshTokenId = Guid.NewGuid(),
                        AccountId = account.Id,
                        ClientId = clientId ?? application ?? string.Empty,
                        IssuedUtc = now,
                        ExpiresUtc = now + options.RefreshTokenLifetime,
                    };
                    sessions[session.RefreshTokenId] = session;
                    return IssueAccessToken(account, session);
                }
                if (grantType == "refresh_token")
                {
                    string refreshToken;
                    form.TryGetValue("refresh_token", out refreshToken);
                    var refreshTokenId = ParseRefreshTokenId(refreshToken);
                    QSignInSession session;
                    if (refreshTokenId == null || !sessions.TryGetValue(refreshTokenId.Value, out session))
                    {
                        return QReply.Error(400, "invalid_grant", "The refresh token is invalid.");
                    }
                    if (session.ExpiresUtc <= DateTime.UtcNow)
                    {
                        EndSession(session);
                        return QReply.Error(400, "invalid_grant", "The refresh token has expired.");
                    }
                    return IssueAccessToken(accounts[session.AccountId], session);
                }
                return QReply.Error(400, "unsupported_grant_type", "The grant type '" + grantType + "' is not supported.");
            }
        }

        private QReply IssueAccessToken(QAccount account, QSignInSession session)
        {
            var now = DateTime.UtcNow;
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var accessToken = new QAccessToken { RefreshTokenId = session.RefreshTokenId, ExpiresUtc = now + options.TokenLifetime };
            accessTokens[token] = accessToken;

            // The refresh token travels as a JSON text inside a string.
            var refreshToken = new JObject
            {
                ["Id"] = session.RefreshTokenId,
                ["IssuedUtc"] = session.IssuedUtc,
                ["ExpiresUtc"] = session.ExpiresUtc,
            };
            return QReply.Json(200, new JObject
            {
                ["access_token"] = token,
                ["token_type"] = "bearer",
                ["expires_in"] = (int)options.TokenLifetime.TotalSeconds,
                ["refresh_token"] = refreshToken.ToString(Formatting.None),
                ["userName"] = account.Email,
                ["userId"] = account.Id.ToString(),
                [".issued"] = now,
                [".expires"] = accessToken.ExpiresUtc,
                ["isAuthor"] = account.IsAuthor,
                ["is_data_consent_given"] = account.IsDataConsentGiven,
                ["date_data_consent_changed"] = account.DateDataConsentChanged,
                ["is_email_consent_given"] = account.IsEmailConsentGiven,
                ["date_email_consent_changed"] = account.DateEmailConsentChanged,
            });
        }

        private static Guid? ParseRefreshTokenId(string refreshToken)
        {
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                return null;
            }
            Guid id;
            if (Guid.TryParse(refreshToken, out id))
            {
                return id;
            }
            try
            {
                var token = JObject.Parse(refreshToken);
                if (Guid.TryParse((string)token["Id"], out id))
                {
                    return id;
                }
            }
            catch (JsonException)
            {
            }
            return null;
        }

        /// <summary>
        /// The caller named by the request's bearer token, or null when the token is missing,
        /// unknown, expired or its sign-in has ended.
        /// </summary>
        public QCaller Authenticate(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var token = header.Substring("Bearer ".Length).Trim();
            lock (sync)
            {
                QAccessToken accessToken;
                if (!accessTokens.TryGetValue(token, out accessToken))
                {
                    return null;
                }
                QSignInSession session;
                if (accessToken.ExpiresUtc <= DateTime.UtcNow || !sessions.TryGetValue(accessToken.RefreshTokenId, out session))
                {
                    accessTokens.Remove(token);
                    return null;
                }
                return new QCaller { Account = accounts[session.AccountId], Session = session };
            }
        }

        /// <summary>
        /// POST api/v2/Account/Logout with LogoutOption, RefreshToken and ClientId. The current
        /// sign-in is the one whose refresh token is named, else the one of the access token.
        /// </summary>
        public QReply Logout(QCaller caller, JObject body)
        {
            var option = (string)body["LogoutOption"];
            lock (sync)
            {
                var current = caller.Session;
                var named = ParseRefreshTokenId((string)body["RefreshToken"]);
                QSignInSession namedSession;
                if (named != null && sessions.TryGetValue(named.Value, out namedSession) && namedSession.AccountId == caller.Account.Id)
                {
                    current = namedSession;
                }

                var own = sessions.Values.Where(s => s.AccountId == caller.Account.Id).ToList();
                List<QSignInSession> ending;
                switch (option)
                {
                    case null:
                    case "CurrentSession":
                        ending = new List<QSignInSession> { current };
                        break;
                    case "ApplicationSessions":
                        ending = own.Where(s => s.ClientId == current.ClientId).ToList();
                        break;
                    case "AllOtherSessions":
                        ending = own.Where(s => s.RefreshTokenId != current.RefreshTokenId).ToList();
                        break;
                    case "AllSession":
                        ending = own;
                        break;
                    default:
                        return QReply.Error(400, "invalid_request", "The logout option '" + option + "' is not known.");
                }
                foreach (var session in ending)
                {
                    EndSession(session);
                }
                return QReply.Message(200, ending.Count == 1 ? "Signed out of 1 session." : "Signed out of " + ending.Count + " sessions.");
            }
        }

        /// <summary>
        /// Removes a sign-in with its refresh token and every access token it gave.
        /// </summary>
        private void EndSession(QSignInSession session)
        {
            sessions.Remove(session.RefreshTokenId);
            foreach (var token in accessTokens.Where(t => t.Value.RefreshTokenId == session.RefreshTokenId).Select(t => t.Key).ToList())
            {
                accessTokens.Remove(token);
            }
        }

        #endregion

        #region Account

        /// <summary>
        /// POST api/v2/account/register with Email, Password, ConfirmPassword, FirstName,
        /// LastName, AgreeToTerms, AgreeToEmail and Country.
        /// </summary>
        public QReply Register(JObject body)
        {
            var email = ((string)body["Email"] ?? string.Empty).Trim();
            var password = (string)body["Password"];
            var errors = new JObject();
            if (email.Length == 0)
            {
                errors["model.Email"] = new JArray("The Email field is required.");
            }
            else if (!EmailPattern.IsMatch(email))
            {
                errors["model.Email"] = new JArray("The Email field is not a valid e-mail address.");
            }
            if (password == null || password.Length < MinimumPasswordLength)
            {
                errors["model.Password"] = new JArray("The Password must be at least " + MinimumPasswordLength + " characters long.");
            }
            if (password != (string)body["ConfirmPassword"])
            {
                errors["model.ConfirmPassword"] = new JArray("The password and confirmation password do not match.");
            }
            if ((bool?)body["AgreeToTerms"] != true)
            {
                errors["model.AgreeToTerms"] = new JArray("You must agree to the terms of use.");
            }
            if (errors.Count > 0)
            {
                return QReply.Json(400, new JObject { ["Message"] = "The request is invalid.", ["ModelState"] = errors });
            }

            lock (sync)
            {
                if (FindByEmail(email) != null)
                {
                    return QReply.ModelState(string.Empty, "Email '" + email + "' is already taken.");
                }
                var now = DateTime.UtcNow;
                // No confirmation mail is sent, and nothing in this store sets IsEmailConfirmed
                // after seeding. As a result, only an account read from AccountsFile can have it
                // true.
                var account = new QAccount
                {
                    Id = Guid.NewGuid(),
                    Email = email,
                    FirstName = (string)body["FirstName"],
                    LastName = (string)body["LastName"],
                    Country = (string)body["Country"],
                    IsDataConsentGiven = true,
                    DateDataConsentChanged = now,
                    IsEmailConsentGiven = (bool?)body["AgreeToEmail"] ?? false,
                    DateEmailConsentChanged = now,
                };
                SetPassword(account, password);
                accounts[account.Id] = account;
                Console.WriteLine("  registered " + account.Email + " as " + account.Id);
            }
            return QReply.Message(200, "The account has been created.");
        }

        /// <summary>
        /// POST api/v2/account/forgot_password with Email. There is no mail here: the reset is
        /// written to the console.
        /// </summary>
        public QReply ForgotPassword(JObject body)
        {
            var email = ((string)body["Email"] ?? string.Empty).Trim();
            if (email.Length == 0)
            {
                return QReply.ModelState("model.Email", "The Email field is required.");
            }
            if (!EmailPattern.IsMatch(email))
            {
                return QReply.ModelState("model.Email", "The Email field is not a valid e-mail address.");
            }
            lock (sync)
            {
                if (FindByEmail(email) == null)
                {
                    return QReply.Json(400, new JObject { ["Message"] = "No account uses the email address " + email + "." });
                }
            }
            Console.WriteLine("  password reset link for " + email + " would be mailed now");
            return QReply.Message(200, "A password reset link has been sent to " + email + ".");
        }

        /// <summary>
        /// GET api/v2/account/info.
        /// </summary>
        public QReply Info(QCaller caller)
        {
            lock (sync)
            {
                var account = caller.Account;
                return QReply.Json(200, new JObject
                {
                    ["Id"] = account.Id,
                    ["IsEmailConfirmed"] = account.IsEmailConfirmed,
                    ["Email"] = account.Email,
                    ["UserName"] = account.Email,
                    ["FirstName"] = account.FirstName,
                    ["LastName"] = account.LastName,
                });
            }
        }

        /// <summary>
        /// POST api/v2/account/update with FirstName and LastName; a field left out keeps its
        /// value.
        /// </summary>
        public QReply Update(QCaller caller, JObject body)
        {
            var firstName = (string)body["FirstName"];
            var lastName = (string)body["LastName"];
            if (firstName == null && lastName == null)
            {
                return QReply.ModelState("model", "Neither FirstName nor LastName was given.");
            }
            lock (sync)
            {
                var account = caller.Account;
                if (account.IsLocked)
                {
                    return QReply.Message(403, "The details of " + account.Email + " can't be changed.");
                }
                if (firstName != null)
                {
                    account.FirstName = firstName.Trim();
                }
                if (lastName != null)
                {
                    account.LastName = lastName.Trim();
                }
            }
            return QReply.Message(200, "Your account details have been updated.");
        }

        /// <summary>
        /// POST api/v2/account/change_password with CurrentPassword, NewPassword and
        /// ConfirmationPassword.
        /// </summary>
        public QReply ChangePassword(QCaller caller, JObject body)
        {
            var currentPassword = (string)body["CurrentPassword"];
            var newPassword = (string)body["NewPassword"];
            if (string.IsNullOrEmpty(currentPassword))
            {
                return QReply.ModelState("model.CurrentPassword", "The Current password field is required.");
            }
            if (newPassword == null || newPassword.Length < MinimumPasswordLength)
            {
                return QReply.ModelState("model.NewPassword", "The New password must be at least " + MinimumPasswordLength + " characters long.");
            }
            if (newPassword != (string)body["ConfirmationPassword"])
            {
                return QReply.ModelState("model.ConfirmationPassword", "The new password and confirmation password do not match.");
            }
            lock (sync)
            {
                var account = caller.Account;
                if (account.IsLocked)
                {
                    return QReply.Message(403, "The password of " + account.Email + " can't be changed.");
                }
                if (!CheckPassword(account, currentPassword))
                {
                    return QReply.ModelState(string.Empty, "Incorrect password.");
                }
                SetPassword(account, newPassword);
            }
            return QReply.Message(200, "Your password has been changed.");
        }

        /// <summary>
        /// POST api/v2/Account/{userId}/Consent with IsDataConsentGiven and IsEmailConsentGiven; a
        /// date changes only with its flag.
        /// </summary>
        public QReply UpdateConsent(QCaller caller, Guid accountId, JObject body)
        {
            var dataConsent = (bool?)body["IsDataConsentGiven"];
            var emailConsent = (bool?)body["IsEmailConsentGiven"];
            if (dataConsent == null || emailConsent == null)
            {
                return QReply.Error(400, "invalid_request", "Both IsDataConsentGiven and IsEmailConsentGiven are required.");
            }
            lock (sync)
            {
                var account = caller.Account;
                if (account.Id != accountId)
                {
                    return QReply.Error(403, "access_denied", "The consent of another account can't be changed.");
                }
                var now = DateTime.UtcNow;
                if (account.IsDataConsentGiven != dataConsent.Value)
                {
                    account.IsDataConsentGiven = dataConsent.Value;
                    account.DateDataConsentChanged = now;
                }
                if (account.IsEmailConsentGiven != emailConsent.Value)
                {
                    account.IsEmailConsentGiven = emailConsent.Value;
                    account.DateEmailConsentChanged = now;
                }
                return QReply.Json(200, new JObject
                {
                    ["IsDataConsentGiven"] = account.IsDataConsentGiven,
                    ["DateDataConsentChanged"] = account.DateDataConsentChanged,
                    ["IsEmailConsentGiven"] = account.IsEmailConsentGiven,
                    ["DateEmailConsentChanged"] = account.DateEmailConsentChanged,
                });
            }
        }

        /// <summary>
        /// DELETE api/v2/Account/{userId}: the account goes with all its sign-ins.
        /// </summary>
        public QReply Delete(QCaller caller, Guid accountId)
        {
            lock (sync)
            {
                var account = caller.Account;
                if (account.Id != accountId)
                {
                    return QReply.Error(403, "access_denied", "Another account can't be deleted.");
                }
                if (account.IsLocked)
                {
                    return QReply.Error(403, "access_denied", "The account " + account.Email + " can't be deleted.");
                }
                foreach (var session in sessions.Values.Where(s => s.AccountId == account.Id).ToList())
                {
                    EndSession(session);
                }
                accounts.Remove(account.Id);
                Console.WriteLine("  deleted " + account.Email);
            }
            return QReply.Message(200, "The account has been deleted.");
        }

        #endregion

        #region Passwords

        private QAccount FindByEmail(string email)
        {
            if (email == null)
            {
                return null;
            }
            return accounts.Values.FirstOrDefault(a => string.Equals(a.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static void SetPassword(QAccount account, string password)
        {
            account.PasswordSalt = RandomNumberGenerator.GetBytes(16);
            account.PasswordHash = Hash(password, account.PasswordSalt);
        }

        private static bool CheckPassword(QAccount account, string password)
        {
            return CryptographicOperations.FixedTimeEquals(Hash(password, account.PasswordSalt), account.PasswordHash);
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        #endregion
    }
}
