/*
 * Request to save app state, held as a string.
 */
using System;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
	public class QSaveAppStateRequest
	{
		[JsonProperty ("StateObject")]
        public string StateObject { get; set; }

		[JsonProperty ("DateSynchronized")]
		public DateTime DateSynchronized { get; set; }

		/// <summary>
		/// Stamps the sync time with the UTC time at construction; callers may overwrite it.
		/// </summary>
		public QSaveAppStateRequest ()
		{
			DateSynchronized = DateTime.UtcNow;
		}
	}
}
