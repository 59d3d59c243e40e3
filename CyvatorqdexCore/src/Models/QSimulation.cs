/*
 * Simulation defaults; duration -1 means infinite, period defaults to 0.02, asynchronous mode off.
 */
namespace Cyvator.qdex.Core.Models {

  public static class QSimulation {
    public const double DURATION_INFINITE             = -1;
    public const double DEFAULT_PERIOD                = 0.02;
    public const bool   DEFAULT_ASYNCHRONOUS_MODE     = false;
  }

}
