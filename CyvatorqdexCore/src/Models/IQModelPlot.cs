/*
 * Plot group contract with read-only offset and scale factors per axis, X and Y axes, a legend,
 * data series and textures, plus a settable subtitle.
 */
using System.Collections.Generic;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelPlot : IQModelGroup, IQModelSimpleTitle, IQPlot
    {
        float OffsetX { get; }
        float OffsetY { get; }
        float ScaleX { get; }
        float ScaleY { get; }
        IQModelAxis XAxis { get; }
        IQModelAxis YAxis { get; }
        string Subtitle { get; set; }
        QAxesType Type { get; }
        IQModelLegend Legend { get; }
        IList<QModelDataSeriesPoint> DataSeries { get; }
        IList<IQModelTexture> Textures { get; }
        /// <summary>
        /// Both parameters default to null, so Invalidate can be called with no arguments.
        /// </summary>
        void Invalidate(object sender = null, QPlotEventArgs e = null);

        [QScriptable]
        void Reset();
    }
}
