/*
 * Trigger conditions: edges by direction, sign or level, including a held level.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QEdgeType {
    None,
    Rising,
    Falling,
    Either,
    Positive,
    Negative,
    Level,
    LevelHold,
  }

}
