/*
 * Library menu entry that also carries the sort order it selects.
 */
namespace Cyvator.qdex.Core.Library
{
    public class QLibrarySortMenuItemModel : QLibraryMenuItemModel
    {
        public QLibrarySortType SortType { get; set; }

        public QLibrarySortMenuItemModel()
        {

        }
    }
}
