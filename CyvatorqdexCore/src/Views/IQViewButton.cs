using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Button view; clicks reach the model through OnClick.
    /// </summary>
    public interface IQViewButton : IQView, IQButton
    {
    }
}
