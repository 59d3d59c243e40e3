/*
 * A button view that is also an option and raises OnVisibilityChanged.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    public interface IQViewOption : IQViewButton, IQOption
    {
        event Action OnVisibilityChanged;
    }
}
