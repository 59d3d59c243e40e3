using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Library;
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

            await QContext.LibraryManager.UpdateDocumentsAsync();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Controls turned off while a module opened come back when the library is in front
            // again.
            EnableLibraryControls(true);
        }

        protected override void OnDestroy()
        {
            QContext.LibraryManager.OnLocalDocumentsUpdated -= LibraryManager_OnLibraryUpdated;
            QContext.LibraryManager.OnRepositoryDocumentsUpdated -= LibraryManager_OnLibraryUpdated;
            QContext.LibraryManager.OnDocumentDownloadActionCompleted -= LibraryManager_OnDocumentDownloadActionCompleted;
            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.library_activity_menu, menu);
            settingsMenuItem = menu.FindItem(Resource.Id.library_settings_menu_item);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.library_settings_menu_item)
            {
                StartActivity(new Intent(this, typeof(QSettingsActivity)));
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
                libraryAdapter.UpdateData(QContext.LibraryManager.Groups);
            });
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
