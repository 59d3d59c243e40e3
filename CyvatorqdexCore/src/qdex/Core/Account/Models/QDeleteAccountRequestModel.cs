/*
 * Request body holding the user id, under the JSON name UserId, for account deletion.
 */
using Newtonsoft.Json;

namespace qdex.Core.Account.Models
{
	public class QDeleteAccountRequestModel
	{
		[JsonProperty("UserId")]
		public string UserId
		{
			get;
			set;
		}
	}
}
