/*
 * Whether a series is rendered as connected lines or as separate points.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QSeriesType {
    Lines,
    Points,
  }

}
