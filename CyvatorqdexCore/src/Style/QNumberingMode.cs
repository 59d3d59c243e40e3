/*
 * Numbering styles: hierarchical, flat, or none.
 */
namespace Cyvator.qdex.Core.Style {
  public enum QNumberingMode {
    Hierarchical,
    Flat,
    None,
  }

}
