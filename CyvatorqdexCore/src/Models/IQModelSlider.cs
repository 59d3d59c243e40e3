/*
 * Slider model whose float Value, MinValue and MaxValue hide inherited members and are
 * QScriptable; InitialValue is not QScriptable.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelSlider : IQModel, IQSlider
    {
        [QScriptable]
        new float Value { get; set; }

        [QScriptable]
        new float MinValue { get; set; }

        [QScriptable]
        new float MaxValue { get; set; }

        float InitialValue { get; set; }
    }
}
