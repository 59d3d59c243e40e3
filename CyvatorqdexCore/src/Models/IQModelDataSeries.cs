/*
 * Generic plot data series over T, with AddData and Clear both marked QScriptable.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelDataSeries<T> : IQModelPlotElement, IQDataSeries<T>, IQModelSimpleTitle
    {
        [QScriptable]
        void AddData(T data);

        [QScriptable]
        void Clear();
    }
}
