/*
 * A view that keeps child views in a list and accepts new ones through AddChild.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Views
{
    public interface IQViewGroup : IQView
    {
        IList<IQView> Children { get; }
        void AddChild(IQView view);
    }
}
