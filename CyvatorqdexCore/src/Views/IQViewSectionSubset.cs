using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// View of the part of a section that falls on one page.
    /// </summary>
    public interface IQViewSectionSubset : IQViewStackLayout, IQSectionSubset
    {
    }
}
