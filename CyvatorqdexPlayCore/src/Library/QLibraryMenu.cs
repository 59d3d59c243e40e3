/*
 * Builds the library side menu as an ordered list of section headers and a dictionary that maps
 * each header title to that section's items. The constructor resolves the library manager from the
 * shared container and adds a categories section and a settings section. The settings section gets
 * a feedback item only when a feedback URL is set, then an about item. Last, the constructor fills
 * the categories from the manager's groups. UpdateLearningModuleCategories can be called again
 * later to rebuild that list, and NumberOfLearningModuleCategories reads its count from the same
 * dictionary.
 */
using System.Collections.Generic;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core;
using Unity;

namespace Cyvator.qdex.Play.Core.Library
{
    public class QLibraryMenu
    {
        private readonly IQLibraryManager libraryManager;

        /// <summary>
        /// Header titles double as the MenuItems keys, so they must stay distinct across sections.
        /// They are read from CoreResources once, when the type is first initialized, so later
        /// resource lookups do not change them.
        /// </summary>
        public static readonly string MenuHeaderTitleCategories = CoreResources.MenuCategoriesHeaderTitle;

        public static readonly string MenuHeaderTitleSort = CoreResources.MenuSortHeaderTitle;

        public static readonly string MenuHeaderTitleSettings = CoreResources.MenuSettingsHeaderTitle;


        public static readonly string SettingsItemTitleAccountDetails = CoreResources.MenuSettingsAccountItemTitle;

        public static readonly string SettingsItemTitleDisplayTutorial = CoreResources.MenuSettingsDisplayTutorialItemTitle;

        public static readonly string SettingsItemTitleFeedback = CoreResources.MenuSettingsFeedbackItemTitle;

        public static readonly string SettingsItemTitleAbout = CoreResources.MenuSettingsAboutItemTitle;


        public static readonly string SortItemTitleDefault = CoreResources.MenuSortDefaultItemTitle;

        public static readonly string SortItemTitleAlphabetical = CoreResources.MenuSortAlphabeticalItemTitle;

        public static readonly string SortItemTitleReverseAlphabetical = CoreResources.MenuSortReverseAlphabeticalItemTitle;

        public static readonly string SortItemTitleDatePublished = CoreResources.MenuSortDatePublishedItemTitle;

        public static readonly string SortItemTitleDateUpdated = CoreResources.MenuSortDateUpdatedItemTitle;

        /// <summary>
        /// Returns 0 instead of throwing when the categories key is absent. The constructor always
        /// adds that key, but MenuItems is a public mutable dictionary, so a caller can remove it.
        /// </summary>
        public int NumberOfLearningModuleCategories
        {
            get
            {
                if (!MenuItems.ContainsKey(MenuHeaderTitleCategories))
                {
                    return 0;
                }

                return MenuItems[MenuHeaderTitleCategories].Count;
            }
        }

        public List<QLibraryMenuItemModel> MenuHeaders { get; }

        public Dictionary<string, List<QLibraryMenuItemModel>> MenuItems { get; }

        public QLibraryMenu()
        {
            // QContext.Container must already hold an IQLibraryManager before any menu is created;
            // the resolved instance is kept for later category refreshes.
            this.libraryManager = QContext.Container.Resolve<IQLibraryManager>();

            this.MenuHeaders = new List<QLibraryMenuItemModel>();

            this.MenuItems = new Dictionary<string, List<QLibraryMenuItemModel>>();

            // MenuHeaders fixes the section order, categories first and settings second, while
            // MenuItems holds each section's contents under the same title.
            this.MenuHeaders.Add(new QLibraryMenuItemModel { Title = QLibraryMenu.MenuHeaderTitleCategories, AccessibilityId = "GroupsMenuItem" });

            // Learning modules
            this.MenuItems.Add(QLibraryMenu.MenuHeaderTitleCategories, new List<QLibraryMenuItemModel>());

            List<QLibraryMenuItemModel> settingsMenuItems = new List<QLibraryMenuItemModel>();

            // The feedback item is added only when FeedbackUrl has visible text; otherwise the
            // settings section holds just the about item.
            if (!string.IsNullOrWhiteSpace(CoreResources.FeedbackUrl))
            {
                settingsMenuItems.Add(new QLibraryMenuItemModel { Title = QLibraryMenu.SettingsItemTitleFeedback, AccessibilityId = "FeedbackMenuItem" });
            }

            settingsMenuItems.Add(new QLibraryMenuItemModel { Title = QLibraryMenu.SettingsItemTitleAbout, AccessibilityId = "AboutMenuItem" });

            this.MenuHeaders.Add(new QLibraryMenuItemModel { Title = QLibraryMenu.MenuHeaderTitleSettings, AccessibilityId = "SettingsMenuItem" });

            this.MenuItems.Add(QLibraryMenu.MenuHeaderTitleSettings, settingsMenuItems);

            // Must run after the categories key is added, because the method returns early without
            // it.
            this.UpdateLearningModuleCategories();
        }

        public void UpdateLearningModuleCategories()
        {
            if (!this.MenuItems.ContainsKey(QLibraryMenu.MenuHeaderTitleCategories))
            {
                return;
            }

            var groupList = this.libraryManager.Groups;

            var list = new List<QLibraryMenuItemModel>();

            foreach (var group in groupList)
            {
                // Two fixed group ids are left out of the menu. Every other group becomes an item
                // whose accessibility id is its name with spaces removed, so "Safety Basics" gives
                // "SafetyBasics", and two names that differ only in spaces share an id.
                switch (group.Id.ToString())
                {
                    case "f9b32459-925a-410e-a16e-b7b0c6a5da7e":
                    case "119384f3-c484-4c9a-8222-b02c4f477c34":
                        break;

                    default:
                        {
                            list.Add(new QLibraryMenuItemModel { Title = group.Name, AccessibilityId = group.Name.Replace(" ", ""), Group = group }); 

                            break;
                        }
                }
            }

            // The list is replaced as a whole, so items from an earlier call never linger; any
            // reference to the old list still sees the old items.
            this.MenuItems[QLibraryMenu.MenuHeaderTitleCategories] = list;
        }
    }
}
