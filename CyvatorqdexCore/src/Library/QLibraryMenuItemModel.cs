/*
 * Mutable model for one library menu entry: its title, accessibility identifier, expanded state
 * and the module group it shows.
 */
namespace Cyvator.qdex.Core.Library
{
    public class QLibraryMenuItemModel
    {
        public string Title { get; set; }
        public string AccessibilityId { get; set; }
        public bool IsExpanded { get; set; }
        public QLibraryLearningModuleGroup Group { get; set; }

        public QLibraryMenuItemModel()
        {

        }
    }
}
