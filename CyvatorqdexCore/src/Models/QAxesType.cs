/*
 * Names the axes layouts; XY is the only layout declared.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QAxesType {
    XY,
  }

}
