/*
 * Side where a legend is placed: top, bottom, left or right.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QLegendPosition {
    Top,
    Bottom,
    Left,
    Right
  }

}
