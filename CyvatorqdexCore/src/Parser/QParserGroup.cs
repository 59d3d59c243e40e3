using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// A group with additional parsing data.
    /// </summary>
    public class QParserGroup : QModelGroup
    {
        /// <summary>
        /// Gets/sets the starting character of this group.
        /// </summary>
        public int Start;

        /// <summary>
        /// Gets the formatting description.
        /// </summary>
        /// <value>The component mixed content.</value>
        public QFormattedText FormattedText { get; private set; }

        /// <summary>
        /// Construct and initialize an instance.
        /// </summary>
        public QParserGroup()
        {
            FormattedText = new QFormattedText();
            Start = 0;
        }

    }
}
