/*
 * Model linked to an IQModelPlot that raises OnUpdated with QPlotEventArgs and offers Reset.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelPlotElement : IQModel, IQPlotElement
    {
        IQModelPlot Plot { get; }

        event System.EventHandler<QPlotEventArgs> OnUpdated;

        void Reset();
    }
}
