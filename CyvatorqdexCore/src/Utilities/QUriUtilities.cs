using System;

namespace Cyvator.qdex.Core.Utilities
{
    /// <summary>
    /// Helpers for the URIs that documents and scripts use.
    /// </summary>
    public static class QUriUtilities
    {
        /// <summary>
        /// The scheme of links to a document: "qdex:{document id}", optionally followed by '?', '#'
        /// or '/' and a reference inside that document.
        /// </summary>
        public const string QdexScheme = "qdex";

        /// <summary>
        /// Returns true if the text is an absolute http or https URI.
        /// </summary>
        public static bool IsHttpBasedUri(string uri)
        {
            Uri result;
            return Uri.TryCreate(uri, UriKind.Absolute, out result) &&
                (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Resolves a URI against the URI of the current document, the way media models resolve
        /// theirs. An absolute URI, a blank one or one read with no current document is returned
        /// unchanged.
        /// </summary>
        public static string GetAbsoluteUri(string uri)
        {
            var absoluteUri = uri;
            var documentUri = QContext.CurrentDocument?.Model?.Uri;
            if (documentUri != null && !string.IsNullOrWhiteSpace(uri))
            {
                absoluteUri = new Uri(new Uri(documentUri), uri).AbsoluteUri;
            }
            return absoluteUri;
        }

        /// <summary>
        /// Reads a link to a document: "qdex:{document id}" with an optional reference after '?',
        /// '#' or '/'. The query is the reference, or an empty string when there is none.
        /// </summary>
        /// <returns>False if the URI is not a qdex link or the document id is not a Guid.</returns>
        public static bool TryParseQdexUrl(Uri url, out Guid docId, out string query)
        {
            docId = Guid.Empty;
            query = null;
            if (url == null || !url.IsAbsoluteUri || url.Scheme != QdexScheme)
            {
                return false;
            }

            // The text after "qdex:", without the "//" of the authority form.
            var text = url.OriginalString.Substring(QdexScheme.Length + 1).TrimStart('/');
            var separator = text.IndexOfAny(new char[] { '?', '#', '/' });
            var id = separator < 0 ? text : text.Substring(0, separator);
            if (!TryIdToGuid(id, out docId))
            {
                return false;
            }
            query = separator < 0 ? string.Empty : Uri.UnescapeDataString(text.Substring(separator + 1));
            return true;
        }

        /// <summary>
        /// Turns an identifier written in a document into a Guid, e.g.
        /// "0f8fad5b-d9cb-469f-a165-70867728950e", with or without braces, or the name-safe form
        /// that the library and the parser write, "G0F8FAD5B_D9CB_469F_A165_70867728950E".
        /// </summary>
        public static bool TryIdToGuid(string id, out Guid guid)
        {
            guid = Guid.Empty;
            if (id == null)
            {
                return false;
            }
            var text = id.Trim();
            // A Guid never starts with "G", so the prefix marks the name-safe form.
            if (text.StartsWith("G", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(1).Replace('_', '-');
            }
            return Guid.TryParse(text, out guid);
        }
    }
}
