/*
 * Location accuracy levels from Best to Lowest, taken by sensor location updates.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QLocationAccuracy {
    Best,
    High,
    Good,
    Balanced,
    Low,
    Lowest
  }

}
