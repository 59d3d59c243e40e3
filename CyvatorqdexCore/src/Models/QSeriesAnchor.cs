/*
 * Whether a series is positioned in axes coordinates or view coordinates.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QSeriesAnchor {
    Axes,
    View
  }

}
