/*
 * How texture coordinates outside the zero-to-one range resolve: clamp, repeat, or mirror.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QTextureCoordinateWrapMode {
    ClampToEdge,
    Repeat,
    MirroredRepeat
  }

}
