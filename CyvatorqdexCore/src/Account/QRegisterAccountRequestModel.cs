/*
 * Holds the fields sent to register an account, serialized by Newtonsoft.Json under the name given
 * in each JsonProperty.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Account
{
    public class QRegisterAccountRequestModel
    {
        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("Password")]
        public string Password { get; set; }

        [JsonProperty("ConfirmPassword")]
        public string ConfirmPassword { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("AgreeToTerms")]
        public bool AgreeToTerms { get; set; }

        /// <summary>
        /// Serialized as "AgreeToEmail", not under the property's own name, so the JSON key differs
        /// from the C# name.
        /// </summary>
        [JsonProperty("AgreeToEmail")]
        public bool AgreeToMarketingEmails { get; set; }

        [JsonProperty("Country")]
        public string Country { get; set; }
    }
}
