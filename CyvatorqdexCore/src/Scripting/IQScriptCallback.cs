/*
 * A callable script function that takes and returns object arrays.
 */
namespace Cyvator.qdex.Core.Scripting {
  public interface IQScriptCallback {
    object[] Call( params object[] arguments );
  }
}
