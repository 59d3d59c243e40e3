/*
 * A helper contract with one call that updates a given view's visibility.
 */
namespace Cyvator.qdex.Core.Views
{
    public interface IQViewHelper
    {
        void UpdateVisibility(IQView view);
    }
}
