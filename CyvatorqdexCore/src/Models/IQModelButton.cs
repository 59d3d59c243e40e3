using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Button with text, image source and alternate text; a signal reads each click as a one-step pulse.
    /// </summary>
    public interface IQModelButton : IQModel, IQButton
    {
    }
}
