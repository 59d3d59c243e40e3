/*
 * Chooses between element-wise gain and matrix gain applied to a signal.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QGainMode {
    Elements,
    Matrix
  }

}
