/*
 * Pager states: idle, moving, or settling after a movement.
 */
namespace Cyvator.qdex.Core.Pager {

  public enum QPagerState {
    IDLE,
    MOVING,
    SETTLING,
  };

}
