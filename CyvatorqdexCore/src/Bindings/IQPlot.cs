using System;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A plot is a container for a series of axes and visual display points.
    /// In practice, it will take the data given to it via a signal and display
    /// the data in a visually appealing manner. It gives the user a way to
    /// easily pan, zoom and otherwise manipulate the resolution using rich and
    /// intuitive GUI interfaces.
    /// </summary>
    public interface IQPlot : IQBindable, IQStylish, IQConcurrent, IQTitle
    {
        /// <summary>
        /// Returns the expected number of frames per second.
        /// </summary>
        float FramesPerSecond { get; }

        /// <summary>
        /// Returns the aspect ratio to maintain. If <c>1.0</c>, maintains a square plot, if <c>Float.NaN</c>,
        /// doesn't worry about aspect ratio.
        /// </summary>
        float AspectRatio { get; }

        /// <summary>
        /// Returns the information that should be displayed under the x-axis (typically on the bottom of the plot).
        /// </summary>
        string Subtitle { get; }

        /// <summary>
        /// Raised when the subtitle has changed.
        /// </summary>
        [QBindingEvent("SubtitleChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnSubtitleChanged;

        /// <summary>
        /// Executed when model's subtitle changes.
        /// </summary>
        /// <param name="text">new subtitle</param>
        [QBindingDelegate("SubtitleChanged")]
        void SubtitleChanged(string text);

        /// <summary>
        /// Handles the x-axis.
        /// </summary>
        IQAxis XAxis { get; }

        /// <summary>
        /// Handles the y-axis.
        /// </summary>
        IQAxis YAxis { get; }

        /// <summary>
        /// Raised when it's time to update plot data before drawing (if applicable), and then to draw to the screen.
        /// </summary>
        [QBindingEvent("Draw", QBindingDirection.ModelToView)]
        event EventHandler<QPlotEventArgs> OnDraw;

        /// <summary>
        /// Executed when the model is ready to plot.
        /// </summary>
        /// <remarks>
        /// \since 1.3
        /// </remarks>
        [QBindingDelegate("Draw")]
        void Draw(object sender = null, QPlotEventArgs e = null);

        /// <summary>
        /// Notification to compute the x and y axes ranges before drawing.
        /// </summary>
        void ComputeAxesRanges();

        /// <summary>
        /// Raised from view when a plot has been panned
        /// </summary>
        [QBindingEvent("Pan", QBindingDirection.ViewToModel)]
        event QValueChangedHandler<QPan> OnPan;

        /// <summary>
        /// Executed when a plot has been panned
        /// </summary>
        [QBindingDelegate("Pan")]
        void Pan(QPan pan);

        /// <summary>
        /// Raised from view when a plot has been tapped
        /// </summary>
        [QBindingEvent("Tap", QBindingDirection.ViewToModel)]
        event QValueChangedHandler<float, float> OnTap;

        /// <summary>
        /// Executed when a plot has been tapped
        /// </summary>
        [QBindingDelegate("Tap")]
        void Tap(float x, float y);

        /// <summary>
        /// Raised from view when a plot has been zoomed
        /// </summary>
        [QBindingEvent("Zoom", QBindingDirection.ViewToModel)]
        event QValueChangedHandler<float, float> OnZoom;

        /// <summary>
        /// Executed when a plot has been zommed
        /// </summary>
        [QBindingDelegate("Zoom")]
        void Zoom(float x, float y);

        /// <summary>
        /// Allows the user to indicate the plot bounds manually using the Bounds property.
        /// </summary>
        bool Manual { get; set; }
    }
}
