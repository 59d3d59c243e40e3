/*
 * Style storage split into a reader and a writer. The reader offers typed lookups by QStyleKey,
 * local-only or general, for single or all values, plus a change event. The writer sets values,
 * links other keys or style sets, and holds a parent style.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Utilities;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Style {
  public interface IQStyleSet : IQStyleSetReader {

    void SetStyle<T>( QStyleKey name, T value, bool nonCascading = true );
    void AddLinkToStyles( QStyleKey key, bool ignoreCounters = false );
    void AddLinkToStyles( IQStyleSet styleSet, bool ignoreCounters = false );

    IQStyleSet ParentStyle { get; set; }

    QNumberingLocation GetAutoNumbering( QSourceContext context, out string text );
  }

  public interface IQStyleSetReader {
    T GetStyle<T>( QStyleKey name, T defaultValue = default( T ) );
    List<T> GetAllStyles<T>( QStyleKey name, T defaultValue = default( T ) );

    bool TryGetLocalStyle<T>( QStyleKey name, out T value );
    bool TryGetStyle<T>( QStyleKey name, out T value );
    bool TryGetAllStyles<T>( QStyleKey name, out List<T> values );

    event QStyleChangedHandler OnStyleChanged;
  }

}
