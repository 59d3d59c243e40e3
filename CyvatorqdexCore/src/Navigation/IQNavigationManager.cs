/*
 * Declares navigation by page index through a single GoToPage call.
 */
namespace Cyvator.qdex.Core.Navigation {

  public interface IQNavigationManager {
    void GoToPage(int pageIndex);
  }

}
