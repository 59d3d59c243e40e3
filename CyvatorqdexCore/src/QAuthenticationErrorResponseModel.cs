/*
 * Parses an authentication failure reply into its error code and description.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
	public class QAuthenticationErrorResponseModel
	{
		[JsonProperty ("error")]
		public string Error { get; set; }

		[JsonProperty ("error_description")]
		public string ErrorDescription { get; set; }
	}
}
