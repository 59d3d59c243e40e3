/*
 * Request body carrying the first and last names to update on the account.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
	public class QUpdateAccountDetailsRequest
	{
		[JsonProperty ("FirstName")]
		public string FirstName { get; set; }

		[JsonProperty ("LastName")]
		public string LastName { get; set; }
	}
}
