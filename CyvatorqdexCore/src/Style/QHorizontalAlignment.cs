/*
 * Horizontal alignment choices: left, center or right.
 */
namespace Cyvator.qdex.Core.Style {
  public enum QHorizontalAlignment {
    Left,
    Center,
    Right,
  }

}
