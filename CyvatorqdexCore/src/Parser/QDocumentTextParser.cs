using System.IO;
using System.Xml;

using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// Implements parsing of text.
    /// </summary>
    public class QDocumentTextParser : QDocumentParserBase
    {
        /// <summary>
        /// The XML settings.
        /// </summary>
        private XmlReaderSettings settings;

        /// <summary>
        /// Construct and initialize an instance.
        /// </summary>
        /// <param name="documentUri">The location from which the parser is loading.</param>
        /// <param name="uri">The substituted full URI when path-based extensions are used.</param>
        /// <param name="validationCallback">The optional validation callback.</param>
        public QDocumentTextParser(string documentUri, string uri, QValidationEventHandler validationCallback = null) : base(validationCallback)
        {
            // These are fields of the base parser. The base uses them for source context when it
            // reports errors.
            this.documentUri = documentUri;
            this.uri = uri;
            settings = null;
        }

        /// <summary>
        /// Parses the specified property text.
        /// </summary>
        /// <returns>The parse.</returns>
        /// <param name="text">The text to parse.</param>
        /// <param name="preserveWhiteSpace">Indicates whether white space is preserved. Defaults to <see langword="false"/>.</param>
        public QFormattedText Parse(string text, bool preserveWhiteSpace = false)
        {
            // The settings are built once and reused for every later Parse call on this instance.
            if (settings == null)
            {
                // Stores previous value of table by default, so we create a new one to ensure it doesn't try to keep things like '<'.
                settings = new XmlReaderSettings();
                // A fresh NameTable keeps names interned by earlier readers out of this one.
                // AddMixedContentNames then registers the names the mixed-content parser compares
                // against.
                settings.NameTable = new NameTable();
                AddMixedContentNames(settings.NameTable);

                settings.IgnoreComments = true;
                // Whitespace-only nodes between tags are kept, like any other text, so
                // preserveWhiteSpace governs them as it governs text inside nodes.
            }

            var label = new QFormattedText();

            //Setup XML reader
            using (reader = XmlReader.Create(
                new StringReader("<p>" + text + "</p>"), settings))
            {
                // The first Read moves onto the wrapping <p>, where ParseMixedContent expects to
                // start.
                reader.Read();
                label = ParseMixedContent(out _, preserveWhiteSpace);
            }
            return label;
        }
    }

}
