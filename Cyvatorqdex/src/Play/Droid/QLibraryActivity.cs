using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Play.Core.Features;
using Cyvator.qdex.Play.Core.Library;
using Cyvator.qdex.Play.Droid.Activities;
using Cyvator.qdex.Play.Droid.Library;

namespace Cyvator.qdex.Play.Droid
{
    /// <summary>
    /// The library screen and the app's launcher: one row per module group that the library
    /// manager holds, refreshed whenever the library is updated.
    /// </summary>
    [Activity(Label = "qdex", MainLauncher = true, Theme = "@style/Theme.Codex")]
    public class QLibraryActivity : AppActivityBase
    {
        #region Instance Variables

        private const string viewName = "Library";

        private RecyclerView libraryRecyclerView;
        private QModuleGroupCellRecyclerViewAdapter libraryAdapter;
        private IMenuItem settingsMenuItem;
        private readonly Dictionary<int, QLibraryMenuItemModel> libraryMenuItems = new Dictionary<int, QLibraryMenuItemModel>();
        private QLibraryLearningModuleGroup shownCategory;
        private bool loggedOutSinceShown;

        #endregion

        #region Properties

        public override string ViewName => viewName;

        #endregion

        public static string GetViewName()
        {
            return viewName;
        }

        #region Activity Lifecycle Members

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterApplicationCallbacks();
            InitializeMainActivity(true);
            SendAppStartedAnalytics();
            StartApiServer();

            intent = Intent;
            if (launchOption == QLaunchOptions.MultiPage)
            {
                // The library is skipped: the page to show is handed over under the "SinglePage"
                // extra, which QSinglePageActivity reads.
                StartActivity(new Intent(this, typeof(QSinglePageActivity)));
                return;
            }

            var container = FindViewById<FrameLayout>(Resource.Id.toolbar_container_id);
            LayoutInflater.Inflate(Resource.Layout.activity_library, container, true);

            libraryRecyclerView = FindViewById<RecyclerView>(Resource.Id.library_recycler_view);
            libraryRecyclerView.SetLayoutManager(new LinearLayoutManager(this, (int)Orientation.Vertical, false));
            libraryAdapter = new QModuleGroupCellRecyclerViewAdapter(this, QContext.LibraryManager.Groups, new QNotificationBar(this, container));
            libraryRecyclerView.SetAdapter(libraryAdapter);

            QContext.LibraryManager.OnLocalDocumentsUpdated += LibraryManager_OnLibraryUpdated;
            QContext.LibraryManager.OnRepositoryDocumentsUpdated += LibraryManager_OnLibraryUpdated;
            QContext.LibraryManager.OnDocumentDownloadActionCompleted += LibraryManager_OnDocumentDownloadActionCompleted;
            QContext.AccountManager.OnUserLoggedOut += AccountManager_OnUserLoggedOut;

            await QContext.LibraryManager.UpdateDocumentsAsync();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // Controls turned off while a module opened come back when the library is in front
            // again.
            EnableLibraryControls(true);
            // After a sign-out on another screen the library is read again, as a signed-out user
            // sees it.
            if (loggedOutSinceShown)
            {
                loggedOutSinceShown = false;
                await QContext.LibraryManager.UpdateDocumentsAsync();
            }
        }

        protected override void OnDestroy()
        {
            QContext.LibraryManager.OnLocalDocumentsUpdated -= LibraryManager_OnLibraryUpdated;
            QContext.LibraryManager.OnRepositoryDocumentsUpdated -= LibraryManager_OnLibraryUpdated;
            QContext.LibraryManager.OnDocumentDownloadActionCompleted -= LibraryManager_OnDocumentDownloadActionCompleted;
            QContext.AccountManager.OnUserLoggedOut -= AccountManager_OnUserLoggedOut;
            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.library_activity_menu, menu);
            settingsMenuItem = menu.FindItem(Resource.Id.library_settings_menu_item);
            AddLibraryMenu(menu);
            return true;
        }

        /// <summary>
        /// The library's menu (QLibraryMenu) after the settings item: each section's title, then its
        /// items, as the feature toggles show them.
        /// </summary>
        private void AddLibraryMenu(IMenu menu)
        {
            var libraryMenu = new QLibraryMenu();
            libraryMenuItems.Clear();
            var order = 1;
            foreach (var header in libraryMenu.MenuHeaders)
            {
                var title = header.Title;
                if (title == QLibraryMenu.MenuHeaderTitleCategories)
                {
                    if (!QPlayFeatureToggle.DisplayLibraryMenuGroupsSection)
                    {
                        continue;
                    }
                    if (QPlayFeatureToggle.DisplayAlternativeLibraryMenuGroupText)
                    {
                        title = QPlayFeatureToggle.AlternateLibraryMenuGroupText;
                    }
                }
                else if (title == QLibraryMenu.MenuHeaderTitleSort && !QPlayFeatureToggle.DisplayLibraryMenuSortSection)
                {
                    continue;
                }

                // A section title is not an item to pick.
                menu.Add(order, order, order, title).SetEnabled(false);
                order++;
                foreach (var menuItem in libraryMenu.MenuItems[header.Title])
                {
                    menu.Add(order, order, order, menuItem.Title);
                    libraryMenuItems[order] = menuItem;
                    order++;
                }
            }
        }

        /// <summary>
        /// A category shows its group's modules only (back shows every group again); a settings
        /// item opens its screen.
        /// </summary>
        private void OnLibraryMenuItemSelected(QLibraryMenuItemModel menuItem)
        {
            if (menuItem.Group != null)
            {
                shownCategory = menuItem.Group;
                libraryAdapter.UpdateData(new List<QLibraryLearningModuleGroup> { menuItem.Group });
            }
            else if (menuItem.Title == QLibraryMenu.SettingsItemTitleAbout)
            {
                StartActivity(new Intent(this, typeof(QAboutqdexActivity)));
            }
            else if (menuItem.Title == QLibraryMenu.SettingsItemTitleFeedback)
            {
                var feedbackIntent = new Intent(this, typeof(QModalActivity));
                feedbackIntent.PutExtra(QModalActivity.INTENT_KEY_INT_MODAL_TYPE, QModalActivity.ModalType.WEB);
                feedbackIntent.PutExtra(QModalActivity.INTENT_KEY_STRING_MODAL_DESCRIPTOR, CoreResources.FeedbackUrl);
                StartActivity(feedbackIntent);
            }
        }

        public override void OnBackPressed()
        {
            if (shownCategory != null)
            {
                shownCategory = null;
                libraryAdapter.UpdateData(QContext.LibraryManager.Groups);
                return;
            }
            base.OnBackPressed();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.library_settings_menu_item)
            {
                // The library's settings show both the account and the about sections.
                var settingsIntent = new Intent(this, typeof(QSettingsActivity));
                settingsIntent.PutExtra(QSettingsActivity.SHOW_ABOUT_DETAILS_KEY, true);
                settingsIntent.PutExtra(QSettingsActivity.SHOW_ACCOUNT_DETAILS_KEY, true);
                StartActivity(settingsIntent);
                return true;
            }
            QLibraryMenuItemModel libraryMenuItem;
            if (libraryMenuItems.TryGetValue(item.ItemId, out libraryMenuItem))
            {
                OnLibraryMenuItemSelected(libraryMenuItem);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        #endregion

        /// <summary>
        /// Turns the module list and the settings entry on or off while a module is opened or
        /// downloaded.
        /// </summary>
        public void EnableLibraryControls(bool enabled)
        {
            if (libraryRecyclerView != null)
            {
                libraryRecyclerView.Enabled = enabled;
            }
            settingsMenuItem?.SetEnabled(enabled);
        }

        /// <summary>
        /// Opens the document with the given id, at the reference inside it, from whichever screen
        /// is in front.
        /// </summary>
        public static void OpenDocument(Guid documentId, string entityName, string reference, Guid? referringDocumentId)
        {
            var intent = new Intent(QAndroidContext.CurrentContext, typeof(QDocumentReadingActivity));
            intent.PutExtra(QDocumentReadingActivity.DOCUMENT_ID_KEY, documentId.ToString());
            if (!string.IsNullOrEmpty(reference))
            {
                intent.PutExtra(QDocumentReadingActivity.DOCUMENT_REFERENCE_KEY, reference);
            }
            if (!string.IsNullOrEmpty(entityName))
            {
                intent.PutExtra(QDocumentReadingActivity.DOCUMENT_ENTITY_NAME_KEY, entityName);
            }
            if (referringDocumentId != null)
            {
                intent.PutExtra(QDocumentReadingActivity.DOCUMENT_REFERRING_DOCUMENT_KEY, referringDocumentId.Value.ToString());
            }
            QAndroidContext.CurrentContext.StartActivity(intent);
        }

        private void LibraryManager_OnLibraryUpdated(object sender, QLibraryEventArgs e)
        {
            RunOnUiThread(() =>
            {
                shownCategory = null;
                libraryAdapter.UpdateData(QContext.LibraryManager.Groups);
                // The categories of the library's menu follow the groups.
                InvalidateOptionsMenu();
            });
        }

        /// <summary>
        /// A sign-out that ends this device's session changes what the library may show.
        /// </summary>
        private void AccountManager_OnUserLoggedOut(object sender, QUserLogoutEventArgs e)
        {
            if (e.Success && e.Type != QLogoutOption.AllOtherSessions)
            {
                loggedOutSinceShown = true;
            }
        }

        /// <summary>
        /// A download turns the controls off; they come back when it ends, failed or not. A
        /// module that then opens turns them off again.
        /// </summary>
        private void LibraryManager_OnDocumentDownloadActionCompleted(object sender, QLibraryEventArgs e)
        {
            RunOnUiThread(() =>
            {
                EnableLibraryControls(true);
            });
        }
    }
}
