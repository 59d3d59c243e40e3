namespace Cyvator.qdex.Core.Scripting {
  /// <summary>
  /// Read-only lookup of a variable by name.
  /// </summary>
  public interface IQScriptScope {
    /// <param name="key">
    /// Variable name.
    /// </param>
    object this[ string key ] { get; }
  }
}
