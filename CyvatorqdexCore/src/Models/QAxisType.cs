/*
 * Selects how an axis maps values: linear, logarithmic or decibel scale.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QAxisType {
    Linear,
    Logarithmic,
    Decibel,

  }

}
