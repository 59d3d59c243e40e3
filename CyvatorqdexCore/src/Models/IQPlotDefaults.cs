/*
 * Groups default plot settings: X and Y axis defaults, plus the gesture modes used for pan, tap
 * and zoom.
 */
namespace Cyvator.qdex.Core.Models {

  public interface IQPlotDefaults {
    IQAxisDefaults              X           { get; }
    IQAxisDefaults              Y           { get; }
    QGestureMode                PanMode     { get; }
    QGestureMode                TapMode     { get; }
    QGestureMode                ZoomMode    { get; }

  }

}
