using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Utilities;
using System.Collections.Generic;
using System.Xml;

namespace Cyvator.qdex.Core.Parser
{

  /// <summary>
  /// This class parses a String of inline text to build an array of PlatformText elements that can be rendered in a page's layout.
  /// </summary>
  public interface IQTextParser 
  {

    /// <summary>
    /// Parses a string of inline text into formatted text.
    /// </summary>
    QFormattedText Parse( IQModel model, string text, bool preserveWhitespace = false, QValidationEventHandler validationCallback = null );
    /// <summary>
    /// Reads from an XmlReader subtree instead of a string, and also takes a list of dynamic spans.
    /// </summary>
    QFormattedText PreParse( XmlReader subtreeReader, IList<QFormattedDynamicSpan> dynamicSpans, bool preserveWhitespace = false, QValidationEventHandler validationCallback = null );
  }
}
