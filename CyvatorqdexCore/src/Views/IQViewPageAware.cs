/*
 * Lets a component be handed a page view through its single SetupPage call.
 */
namespace Cyvator.qdex.Core.Views
{
    public interface IQViewPageAware
    {
        void SetupPage(IQViewPage pageView);
    }
}
