/*
 * A button view that is also a choice and raises OnVisibilityChanged.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    public interface IQViewChoice : IQViewButton, IQChoice
    {
        event Action OnVisibilityChanged;
    }
}
