/*
 * Password change request body: current password, new password and its confirmation, serialized
 * under the same names.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
	public class QChangePasswordRequest
	{
		[JsonProperty ("CurrentPassword")]
		public string CurrentPassword { get; set; }

		[JsonProperty ("NewPassword")]
		public string NewPassword { get; set; }

		[JsonProperty ("ConfirmationPassword")]
		public string ConfirmationPassword { get; set; }
	}
}
