using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Slider view; value changes made by the user reach the model through OnValueChanged.
    /// </summary>
    public interface IQViewSlider : IQView, IQSlider
    {
    }
}
