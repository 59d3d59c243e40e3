using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Utilities;
using System.IO;

namespace Cyvator.qdex.Core.Parser
{

  /// <summary>
  /// The Parser class builds a DocumentModel from a file using the provided DocumentModelFactory.
  /// </summary>
  public interface IQParser
  {

    /// <summary>
    /// Parse from URL.
    /// </summary>
    /// <param name="url">The URL to build from.</param>
    /// <param name="paginator">The DocumentModelFactory to build the DocumentModel with.</param>
    /// <param name="validationCallback">An optional delegate to handle schema validation issues.</param>
    /// <returns>The DocumentModel that has been built.</returns>
    QDocumentRoot Parse( System.Uri url, IQPaginator paginator, QValidationEventHandler validationCallback = null );

    /// <summary>
    /// Parse from URL.
    /// </summary>
    /// <param name="url">The URL to build from.</param>
    /// <param name="validationCallback">An optional delegate to handle schema validation issues.</param>
    /// <returns>The DocumentModel that has been built.</returns>
    QDocumentRoot Parse( System.Uri url, QValidationEventHandler validationCallback = null );

    /// <summary>
    /// Parse from input stream.
    /// </summary>
    /// <param name="input">The stream to build from.</param>
    /// <param name="paginator">The DocumentModelFactory to build the DocumentModel with.</param>
    /// <param name="validationCallback">An optional delegate to handle schema validation issues.</param>
    /// <returns>The DocumentModel that has been built.</returns>
    QDocumentRoot Parse( Stream input, IQPaginator paginator, QValidationEventHandler validationCallback = null );

    /// <summary>
    /// Parse from input stream.
    /// </summary>
    /// <param name="input">The stream to build from.</param>
    /// <param name="validationCallback">An optional delegate to handle schema validation issues.</param>
    /// <returns>The DocumentModel that has been built.</returns>
    QDocumentRoot Parse( Stream input, QValidationEventHandler validationCallback = null );
  }

}
