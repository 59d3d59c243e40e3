/*
 * A view group that is also a page and has a settable Active flag.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    public interface IQViewPage : IQViewGroup, IQPage
    {
        bool Active { get; set; }
    }
}
