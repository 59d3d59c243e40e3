using OpenTK.Graphics;

namespace Cyvator.qdex.Core.Views
{
  // Declared inside the namespace so it wins over the namespace Cyvator.qdex.Core.Extensions.
  using Extensions = Cyvator.qdex.Core.Style.Extensions;

  /// <summary>
  /// Converts a QColor into the OpenTK colour type used for drawing.
  /// </summary>
  public static class QColorExtensions
  {
    public static Color4 ToColor4(this Style.QColor color)
    {
      // Each channel is cast to byte, so values above 255 keep only their low eight bits.
      var red = (byte)Extensions.Red(color);
      var green = (byte)Extensions.Green(color);
      var blue = (byte)Extensions.Blue(color);
      var alpha = (byte)Extensions.Alpha(color);

      return new Color4(red, green, blue, alpha);
    }
  }
}
