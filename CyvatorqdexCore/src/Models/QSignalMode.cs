/*
 * Whether all of a signal's samples are used or only recent ones.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QSignalMode {
    All,
    Recent,
  }

}
