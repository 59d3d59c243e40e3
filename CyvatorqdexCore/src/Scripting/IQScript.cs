/*
 * Contract for a script host: scopes are pushed and popped around added variables, and code is
 * added either as a script or as a callback returned for later calls with string-named arguments.
 * Each code-adding call takes either one source context or a list of script line maps.
 */
using Cyvator.qdex.Core.Utilities;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Scripting {
  public interface IQScript {
    void                          PushScope( QSourceContext context, System.Guid variableId, string variableName, IQScriptScope value );
    void                          PushScope( QSourceContext context );
    void                          PopScope( QSourceContext context );
    void                          AddVariable( QSourceContext context, System.Guid variableId, string variableName, object value );
    IQScriptCallback              AddCallback( QSourceContext context, string code, params string[] arguments );
    IQScriptCallback              AddCallback( IList<QScriptLineMap> lineMaps, string code, params string[] arguments );
    void                          AddScript( QSourceContext context, string code );
    void                          AddScript( IList<QScriptLineMap> lineMaps, string code );

  }
}
