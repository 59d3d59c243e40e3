/*
 * Factory that produces new IQScript instances through CreateScript.
 */
namespace Cyvator.qdex.Core.Scripting {
  public interface IQScriptFactory {
    IQScript CreateScript();
  }
}
