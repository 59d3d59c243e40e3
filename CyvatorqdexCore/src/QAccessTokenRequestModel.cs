/*
 * Builds a token request body for Json.NET. The constructor fixes the grant type string, and the
 * credential and refresh token fields are left out of the JSON when null.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
	public class QAccessTokenRequestModel
	{
		[JsonProperty ("grant_type")]
		public string GrantType { get; protected set; }

		[JsonProperty ("UserName", NullValueHandling = NullValueHandling.Ignore)]
		public string UserName { get; set; }

		[JsonProperty ("Password", NullValueHandling = NullValueHandling.Ignore)]
		public string Password { get; set; }

		[JsonProperty ("refresh_token", NullValueHandling = NullValueHandling.Ignore)]
		public string RefreshTokenId { get; set; }

		public QAccessTokenRequestModel ()
		{
			SetGrantType (QAccessTokenGrantType.Password);
		}

		public QAccessTokenRequestModel (QAccessTokenGrantType grantType)
		{
			SetGrantType (grantType);
		}

		private void SetGrantType (QAccessTokenGrantType grantType)
		{
			// Maps the enum to its wire value; any other value leaves GrantType null, and it is
			// still written because it has no ignore setting.
			switch (grantType) {
			case QAccessTokenGrantType.Password:
				GrantType = "password";
				break;
			case QAccessTokenGrantType.RefreshToken:
				GrantType = "refresh_token";
				break;
			}
		}
	}
}
