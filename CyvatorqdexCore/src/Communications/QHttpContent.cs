/*
 * Holds one piece of HTTP request content: a value that is tabular data, a byte array or a string,
 * plus an optional part name and file name.
 */
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// This class is used to add content to an HTTP post or observation.
    /// </summary>
    public class QHttpContent
    {
        /// <summary>
        /// Typed as object so the three constructors can store any of their value types here;
        /// readers must check the runtime type.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// No constructor sets this or ContentDisposition, so both stay null until assigned.
        /// </summary>
        public string ContentType { get; set; }
        public string ContentDisposition { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }

        public QHttpContent(IQTabularData value, string name = null, string fileName = null)
        {
            Value = value;
            Name = name;
            FileName = fileName;
        }

        public QHttpContent(byte[] value, string name = null, string fileName = null)
        {
            Value = value;
            Name = name;
            FileName = fileName;
        }

        public QHttpContent(string value, string name = null, string fileName = null)
        {
            Value = value;
            Name = name;
            FileName = fileName;
        }
    }
}
