using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// On/off switch view; toggles reach the model through OnValueChanged.
    /// </summary>
    public interface IQViewSwitch : IQView, IQSwitch
    {
    }
}
