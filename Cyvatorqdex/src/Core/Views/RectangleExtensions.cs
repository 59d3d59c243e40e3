/*
 * Widens an integer Rectangle to RectangleF through the implicit conversion, losing nothing.
 */
using System.Drawing;

namespace Cyvator.qdex.Core.Views
{
  public static class RectangleExtensions
  {
    public static RectangleF ToRectangleF(this Rectangle rectangle)
    {
      return rectangle;
    }
  }
}
