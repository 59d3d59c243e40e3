/*
 * Account details as the server returns them, mapped by Json.NET under names that match the C#
 * properties, with the id parsed as a Guid.
 */
using System;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
	public class QAccountDetailsResponse
	{
		[JsonProperty ("Id")]
		public Guid Id { get; set; }

		[JsonProperty ("IsEmailConfirmed")]
		public bool IsEmailConfirmed { get; set; }

		[JsonProperty ("Email")]
		public string Email { get; set; }

		[JsonProperty ("UserName")]
		public string UserName { get; set; }

		[JsonProperty ("FirstName")]
		public string FirstName { get; set; }

		[JsonProperty ("LastName")]
		public string LastName { get; set; }
	}
}
