/*
 * Parses an account error reply, with a top-level message and lists of messages keyed by field.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
	public class QAccountResponseModel
	{
		[JsonProperty ("Message")]
		public string ErrorMessage { get; set; }

		[JsonProperty ("ModelState")]
		public Dictionary<string, List<string>> State { get; set; }

		/// <summary>
		/// Flattens every list in State into one text, one message per line in dictionary order;
		/// with no State it returns an empty string.
		/// </summary>
		[JsonIgnore]
		public string StateErrorMessage {
			get {
				var errorMessage = string.Empty;
				if (State != null) {
					var messages = new List<string> ();
					foreach (var stateDict in State) {
						foreach (var st in stateDict.Value) {
							messages.Add (st);
						}
					}

					errorMessage = string.Join (Environment.NewLine, messages);
				}

				return errorMessage;
			}
		}
	}
}
