using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyvator.qdex.Core.Utilities
{
    /// <summary>
    /// Turns JSON text into plain objects: an object becomes a Dictionary&lt;string, object&gt;, an
    /// array a List&lt;object&gt;, and a value its string, number, boolean or null.
    /// </summary>
    public static class QJsonDeserializer
    {
        /// <summary>
        /// Deserializes JSON text.
        /// </summary>
        /// <returns>The value, or null if the text is blank or not valid JSON.</returns>
        public static object Deserialize(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                return ToObject(JToken.Parse(json));
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        private static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));

                case JTokenType.Array:
                    return token.Select(ToObject).ToList();

                default:
                    return (token as JValue)?.Value;
            }
        }
    }
}
