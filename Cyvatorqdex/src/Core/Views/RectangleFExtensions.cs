/*
 * Narrows RectangleF to Rectangle by casting each field to int.
 */
using System.Drawing;

namespace Cyvator.qdex.Core.Views
{
  public static class RectangleFExtensions
  {
    public static Rectangle ToRectangle(this RectangleF rectangle)
    {
      // Casts truncate toward zero: X 2.7 gives 2, Width -1.5 gives -1.
      return new Rectangle((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, (int)rectangle.Height);
    }
  }
}
