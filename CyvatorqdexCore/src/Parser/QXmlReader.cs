/*
 * Holds the state of the current XML node as read-only properties: source URI, line and column,
 * element and attribute names, value, node type, error text, and whether the element is empty.
 */
namespace Cyvator.qdex.Core.Parser
{
    public class QXmlReader
    {
        public string BaseURI { get; private set; }
        /// <summary>
        /// The line is an unsigned number while the column is a signed int.
        /// </summary>
        public uint LineNumber { get; private set; }
        public int Column { get; private set; }
        public string ElementName { get; private set; }
        public string AttributeName { get; private set; }
        public string Value { get; private set; }
        public QXmlNodeType NodeType { get; private set; }
        public string Error { get; private set; }
        public bool IsEmptyElement { get; private set; }
    }
}
