/*
 * Primitive kinds for drawing data: points, line forms, triangles, or filled shapes.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QDrawMode {
    Points,
    LineSegments,
    Line,
    ClosedLine,
    Triangles,
    SegmentedFill,
    RadialFill,
  }

}
