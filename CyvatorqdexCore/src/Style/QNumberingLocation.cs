/*
 * Returned by GetAutoNumbering to place its text: none, before, or after.
 */
namespace Cyvator.qdex.Core.Style {
  public enum QNumberingLocation {
    None,
    Prefix,
    Suffix,
  }

}
