using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Axis Interface. Interface to guarantee functionality of any axis that's plotted on a plot.
    /// This provides controls to be able to pan, zoom, and select ticks that should be shown.
    /// </summary>
    public interface IQAxis : IQBindable, IQStylish, IQConcurrent, IQTitle
    {
        /// <summary>
        /// Returns the direction of the axis.
        /// </summary>
        QAxisDimension Dimension { get; }

        /// <summary>
        /// Returns whether we want to display major grid lines
        /// </summary>
        bool DisplayMajorGridLines { get; }

        /// <summary>
        /// Returns whether we want to display minor grid lines.
        /// </summary>
        bool DisplayMinorGridLines { get; }
    }
}
