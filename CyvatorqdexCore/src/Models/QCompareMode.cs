/*
 * Chooses whether a comparison is reported per element, for any, or all.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QCompareMode {
    Elements,
    Any,
    All
  }

}
