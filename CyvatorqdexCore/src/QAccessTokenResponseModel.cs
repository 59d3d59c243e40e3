/*
 * Holds a parsed token response with account and consent flags. The refresh token arrives as JSON
 * text and is exposed as a typed object through two paired properties.
 */
using System;
using Newtonsoft.Json;
using Cyvator.qdex.Core.Account.Models;

namespace Cyvator.qdex.Core
{
	public class QAccessTokenResponseModel
	{
		private QClientRefreshToken refreshToken;

		[JsonProperty ("access_token")]
		public string AccessToken { get; set; }

		[JsonProperty ("token_type")]
		public string TokenType { get; set; }

		[JsonProperty ("expires_in")]
		public int ExpiresIn { get; set; }

		[JsonProperty ("userName")]
		public string Username { get; set; }

		[JsonProperty ("userId")]
		public string UserId { get; set; }

		[JsonProperty (".issued")]
		public DateTime IssuedUtc { get; set; }

		[JsonProperty (".expires")]
		public DateTime ExpiresUtc { get; set; }

		[JsonProperty("isAuthor")]
		public bool IsAuthor { get; set; }

		[JsonProperty("is_data_consent_given")]
		public bool IsDataConsentGiven { get; set; }

		[JsonProperty("date_data_consent_changed")]
		public DateTime? DateDataConsentChanged { get; set; }

		[JsonProperty("is_email_consent_given")]
		public bool IsEmailConsentGiven { get; set; }

		[JsonProperty("date_email_consent_changed")]
		public DateTime? DateEmailConsentChanged { get; set; }

		/// <summary>
		/// Not serialized itself; it shares the backing field with RefreshTokenString, so setting
		/// either changes what the other returns.
		/// </summary>
		[JsonIgnore]
		public QClientRefreshToken RefreshToken
		{
			get { return this.refreshToken; }
			set { this.refreshToken = value; }
		}

		/// <summary>
		/// The refresh_token value is itself JSON text. The setter parses it into the typed token,
		/// and the getter serializes the current token back to text.
		/// </summary>
		[JsonProperty("refresh_token")]
		public string RefreshTokenString
		{
			get { return JsonConvert.SerializeObject(this.refreshToken); }

			set { this.refreshToken = JsonConvert.DeserializeObject<QClientRefreshToken>(value); }
		}
	}
}
