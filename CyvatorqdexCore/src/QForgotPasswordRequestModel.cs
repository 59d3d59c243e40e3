/*
 * Request body carrying only the email for a forgotten password request.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
	public class QForgotPasswordRequestModel
	{
		[JsonProperty ("Email")]
		public string Email { get; set; }
	}
}
