/*
 * Legend group with a settable QLegendPosition. IQModelSimpleTitle adds a settable string Title on
 * top of IQTitle.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelLegend : IQModelGroup, IQModelSimpleTitle, IQLegend
    {
        QLegendPosition Position { get; set; }
    }

    public interface IQModelSimpleTitle : IQTitle
    {
        string Title { get; set; }
    }
}
