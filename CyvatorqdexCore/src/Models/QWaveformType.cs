/*
 * Waveform shapes for generated signals: four periodic forms plus a Random option.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QWaveformType {
    Sine,
    Square,
    Triangle,
    Sawtooth,
    Random
  }

}
