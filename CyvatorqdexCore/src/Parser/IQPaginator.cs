using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Bindings;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Parser {

  /// <summary>
  /// A page factory creates platform-specific pages based on the document model.
  /// </summary>
  public interface IQPaginator {

    IList<IQModelPage> Pages { get; }
    IQModelPage CurrentPage { get; }

    ///<summary>Maps a bindable element to a page instance.</summary>
    Dictionary<IQBindable, System.WeakReference<IQPage>> PageMap { get; }

    /// <summary>
    /// Document-level
    /// </summary>
    void StartDocument( IQModelDocument document );
    void EndDocument( IQModelDocument document );

    /// <summary>
    /// Start and End calls come in matched pairs for documents, sections, section elements, headers
    /// and footers.
    /// </summary>
    void StartSection( IQModelSection section );
    void EndSection( IQModelSection section );

    void StartSectionElement( IQModel element );
    void EndSectionElement( IQModel element );

    void StartHeader( IQModelHeader header );
    void EndHeader( IQModelHeader header );

    /// <summary>
    /// Footers are passed as IQModelHeader, the same type headers use.
    /// </summary>
    void StartFooter( IQModelHeader footer );
    void EndFooter( IQModelHeader footer );

    void PageBreak();

  }
}
