/*
 * Builds the JSON body of a logout request. The constructor turns a QLogoutOption into the string
 * the request carries, then stores the given refresh token and the fixed client id.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Account.Models
{
    public class QLogoutRequestModel
    {
        private const string ClientIdValue = "YOUR_CLIENT_ID";

        [JsonProperty("LogoutOption")]
        public string LogoutOption { get; set; }

        [JsonProperty("RefreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("ClientId")]
        public string ClientId { get; set; }

        public QLogoutRequestModel(QLogoutOption logoutType, string refreshToken)
        {
            switch (logoutType)
            {
                case QLogoutOption.AllOtherSessions:
                    LogoutOption = "AllOtherSessions";
                    break;
                case QLogoutOption.AllSessions:
                    LogoutOption = "AllSession";
                    break;
                case QLogoutOption.ApplicationSessions:
                    LogoutOption = "ApplicationSessions";
                    break;
                case QLogoutOption.CurrentSession:
                    LogoutOption = "CurrentSession";
                    break;
                // QLogoutOption.None, or any value outside the enum, matches no case, so
                // LogoutOption stays null.
                default:
                    break;
            }

            RefreshToken = refreshToken;
            // ClientId comes from the constant, not from a parameter, so every instance carries
            // the same value.
            ClientId = ClientIdValue;
        }
    }
}
