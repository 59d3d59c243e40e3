using System;
using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Describes a single data series. A set of 2D or higher-dimensional points. Currently limited to 2D, however it is possible to expand this to
    /// 3D scatter plots and implicit plots.
    /// </summary>
    public interface IQDataSeries<T> : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Read-only access to the points in this data series.
        /// </summary>
        IQDataBuffer<T> Points { get; }

        /// <summary>
        /// Array of colors, one for each point. I.e. each points a color.
        /// </summary>
        /// <remarks>
        /// \since 1.2
        /// </remarks>
        IQDataBuffer<QColor> Colors { get; }

        /// <summary>
        /// Read-only access to texture coordinates for these points.
        /// </summary>
        /// <remarks>
        /// \since 1.1
        /// </remarks>
        IQTextureCoordinates TextureCoordinates { get; }

        /// <summary>
        /// Color of the point or line
        /// </summary>
        QColor Color { get; set; }

        /// <summary>
        /// Transform for <see cref="Points"/>. Used to scale or size the final plot of the points.
        /// </summary>
        /// <remarks>
        /// \since 1.2
        /// </remarks>
        matrixf Transform { get; }

        /// <summary>
        /// Displays or hides a particular series
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Toggles if a series is rendered in the plot's legend, provided it is set to <see cref="QLegend.Show"/>.
        /// </summary>
        bool ShownInLegend { get; set; }

        /// <summary>
        /// Set the drawing mode for this series
        /// </summary>
        QDrawMode DrawMode { get; set; }

        /// <summary>
        /// Gets or sets the anchor resolution mode for this series.
        /// </summary>
        /// <remarks>
        /// \since 1.3
        /// </remarks>
        QSeriesAnchor Anchor { get; set; }

        /// <summary>
        /// Allows <see cref="Update(QPlotEventArgs)"/> to automatically update the draw buffer.
        /// </summary>
        /// <remarks>
        /// \since 1.3
        /// </remarks>
        bool AutoUpdateDrawBuffer { get; }

        /// <summary>
        /// Raised when the model has requested an update to the draw buffer. The renderer should copy from
        /// <see cref="Points"/>, <see cref="Colors"/>, and <see cref="TextureCoordinates"/>.
        /// </summary>
        [QBindingEvent("UpdateDrawBuffer", QBindingDirection.ModelToView)]
        event EventHandler<QDataSeriesEventArgs> OnUpdateDrawBuffer;

        /// <summary>
        /// Executed when model's draw buffer requests an update.
        /// </summary>
        /// <param name="sender">Object that invoked this event.</param>
        /// <param name="e">Information about the update.</param>
        [QBindingDelegate("UpdateDrawBuffer")]
        void UpdateDrawBuffer(object sender = null, QDataSeriesEventArgs e = null);

        /// <summary>
        /// Allows this data series to update internal data structures. Called by the renderer.
        /// </summary>
        /// <remarks>
        /// \since 1.3
        /// </remarks>
        void Update(QPlotEventArgs e = null);
    }
}
