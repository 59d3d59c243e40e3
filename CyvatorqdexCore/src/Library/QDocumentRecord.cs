/*
 * Holds a document's metadata as a record mapped to JSON keys through Newtonsoft attributes, and
 * raises events when the title or cover image URL is assigned. Equality and hashing depend only on
 * ID, so records with the same ID but different fields compare equal. The static Serialize and
 * Deserialize wrap JsonConvert and log failures through QLog. On failure they return an empty
 * string or null instead of throwing. Copy makes a shallow member-by-member clone.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Cyvator.qdex.Core.Library
{
    public class QDocumentRecord
    {
        /// <summary>
        /// A file-name pattern with a * wildcard; it is static readonly rather than const.
        /// </summary>
        public static readonly string DOCUMENT_XML = "document*.xml";

        private string title = null;
        /// <summary>
        /// Raised on every Title assignment, even when the new value equals the old one.
        /// </summary>
        public event EventHandler<string> OnTitleChanged;

        private string coverImageUrl = null;
        public event EventHandler<string> OnCoverImageChanged;

        [JsonProperty("id")]
        public Guid ID { get; set; }

        /// <summary>
        /// Ignore omits the "title" key when the value is null. Deserialize also runs the setter,
        /// but a newly created record has no subscribers yet.
        /// </summary>
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnTitleChanged?.Invoke(this, value);
            }
        }

        [JsonProperty("abstract", NullValueHandling = NullValueHandling.Ignore)]
        public string Abstract { get; set; }

        [JsonProperty("author", NullValueHandling = NullValueHandling.Ignore)]
        public string Author { get; set; }

        [JsonProperty("institution", NullValueHandling = NullValueHandling.Ignore)]
        public string Institution { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of both serialized and deserialized JSON.
        /// </summary>
        [Obsolete]
        [JsonIgnore]
        public bool IsPublic { get; set; }

        [JsonProperty("access_level")]
        public QDocumentAccessLevel AccessLevel { get; set; }

        [JsonProperty("cover_image_url", NullValueHandling = NullValueHandling.Ignore)]
        public string CoverImageUrl
        {
            get => coverImageUrl;
            set
            {
                // String != compares contents, so assigning the same URL again raises no event,
                // unlike Title.
                if (coverImageUrl != value)
                {
                    coverImageUrl = value;
                    OnCoverImageChanged?.Invoke(this, coverImageUrl);
                }
            }
        }

        /// <summary>
        /// Without NullValueHandling.Ignore, a null value is written as "bundle_url": null.
        /// </summary>
        [JsonProperty("bundle_url")]
        public string BundleUrl { get; set; }

        [JsonProperty("publication_date", ItemConverterType = typeof(IsoDateTimeConverter), NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DatePublished { get; set; }

        [JsonProperty("modified_date", ItemConverterType = typeof(IsoDateTimeConverter), NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DateModified { get; set; }

		[JsonProperty("is_demo_embedded")]
		public bool IsDemoEmbedded { get; set; }

        [JsonProperty("is_demo_undownloadable")]
        public bool IsDemoUndownloadable { get; set; }

        /// <summary>
        /// Lets subclasses raise the cover event directly without changing the stored URL or
        /// comparing values. QEmptyLibraryModule overrides it with an empty body.
        /// </summary>
        protected virtual void CoverImageChanged(string coverImageUrl)
        {
            OnCoverImageChanged?.Invoke(this, coverImageUrl);
        }

		public override bool Equals(Object obj)
		{
            if (obj == null) return false;

			// The is check also accepts subclasses such as QLearningModule, so a module and a
			// plain record with the same ID are equal.
			if (!(obj is QDocumentRecord)) return false;

			return this.ID == (obj as QDocumentRecord).ID;
		}

		/// <summary>
		/// Hashes only ID to stay consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return this.ID.GetHashCode ();
		}

        public QDocumentRecord Copy()
        {
            // Shallow copy: the event delegate fields are copied too, so setters on the copy
            // notify the original's subscribers.
            return (QDocumentRecord) this.MemberwiseClone();
        }

        public static string Serialize(QDocumentRecord documentRecord)
        {
            // Stays empty if serialization throws, so callers get "" rather than an exception.
            string json = string.Empty;
            try
            {
                json = JsonConvert.SerializeObject(documentRecord);
            }
            catch (Exception e)
            {
                QLog.Write(typeof(QDocumentRecord), $"Json serializing document record \"{documentRecord.ToString()}\" failed due to error: {e.Message}", QLogLevel.Error);
            }
            return json;
        }

        public static QDocumentRecord Deserialize(string documentRecord)
        {
            // Stays null if the JSON is malformed, so callers must check for null.
            QDocumentRecord record = null;
            try
            {
                record = JsonConvert.DeserializeObject<QDocumentRecord>(documentRecord);
            }
            catch (Exception e)
            {
                QLog.Write(typeof(QDocumentRecord), $"Json deserializing document record \"{documentRecord}\" failed due to error: {e.Message}", QLogLevel.Error);
            }
            return record;
        }

        public override string ToString()
        {
            // Shows only a subset of fields; Serialize uses it in its error message.
            return $"[QDocumentRecord: ID={ ID }, Title={ Title }, Author={ Author }, CoverImageUrl={ CoverImageUrl }, BundleUrl={ BundleUrl }]";
        }
    }
}
