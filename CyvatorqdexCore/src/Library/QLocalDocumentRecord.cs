/*
 * Local library record that extends QDocumentRecord with embedded, last-opened and starred values,
 * serialised under snake_case JSON names.
 */
using System;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Library
{
    public class QLocalDocumentRecord : QDocumentRecord
    {
        public QLocalDocumentRecord()
        {
        }

        [JsonProperty("is_embedded_document")]
        public bool IsEmbeddedDocument { get; set; }

        [JsonProperty("last_opened")]
        public DateTime LastOpened { get; set; }

        [JsonProperty("is_starred")]
        public bool IsStarred { get; set; }

        /// <summary>
        /// Appends the base record's text, so the output shows both levels.
        /// </summary>
        public override String ToString()
        {
            return String.Format("[QLocalDocumentRecord: IsEmbeddedDocument={0}, LastOpened={1}, IsStarred={2}, {3}]", IsEmbeddedDocument, LastOpened, IsStarred, base.ToString());
        }
    }
}
