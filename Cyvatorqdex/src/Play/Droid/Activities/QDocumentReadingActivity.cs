/*
 * Shows a loaded document as swipeable pages and keeps the pages, the toolbar and shared app state
 * in step while the activity runs. OnCreate chooses a document source from the launch extras or
 * the saved bundle, loads it asynchronously and builds a QViewPager with an adapter over the
 * document's pages. It also enqueues analytics events and sets up a modal popup for the text-size
 * menu. OnResume and OnPause publish this activity's document and pager through QContext and clear
 * them again, so only the resumed reader is current. The nested adapter steps a persisted
 * text-size factor, and the nested listener turns sensor degrees into portrait or landscape
 * changes; other components hear about these through the public events.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Play.Droid.Pager;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Pager;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Android.Content.Res;
using Android.Widget;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Cyvator.qdex.Core.Services;
using Orientation = Android.Content.Res.Orientation;
using ListPopupWindow = Android.Widget.ListPopupWindow;

namespace Cyvator.qdex.Play.Droid.Activities
{

    /// <summary>
    /// The declared ConfigurationChanges stop Android from recreating the activity on rotation or
    /// resize, so the loaded document and pager survive and OnConfigurationChanged runs instead.
    /// </summary>
    [Activity(Label = "qdex", Theme = "@style/Theme.Codex", ConfigurationChanges = (ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize))]
    public class QDocumentReadingActivity : QFragmentActivity, ViewPager.IOnPageChangeListener, ActivityCompat.IOnRequestPermissionsResultCallback, IMenuItemOnMenuItemClickListener
    {
        /// <summary>
        /// Fills the two rows of the module menu popup: position 0 is a sample text drawn at the
        /// current scale, and position 1 holds the decrease and increase buttons. Views are built
        /// only when convertView is null, and a recycled view is returned unchanged.
        /// </summary>
        private class ModuleMenuListAdapter : BaseAdapter, IQAnalyticsView
        {
            /// <summary>
            /// Both limits are inclusive, so the factor can reach exactly 10 or -10 but not go past
            /// them.
            /// </summary>
            private const int FontSizeScaleFactorUpperLimit = 10;
            private const int FontSizeScaleFactorLowerLimit = -10;
            private const string viewName = "ModuleMenu";
            private TextView resultingTextView;
            private Button decreaseFontSizeButton;
            private Button increaseFontSizeButton;
            /// <summary>
            /// This factor may have any value, between -10 and 10. It represents how much the text size must shrink or grow.
            /// Negative values shrink the text, positive values grow the text. Zero value represents the default text size.
            /// </summary>
            private static sbyte fontSizeScaleFactor;
            private IQStateManager stateManager;
            private IQAnalyticsManager analyticsManager;

            /// <summary>
            /// Must match the two positions that GetView handles, 0 and 1.
            /// </summary>
            public override int Count
            {
                get
                {
                    return QDocumentReadingActivity.menuItemCount;
                }
            }

            public string ViewName => viewName;

            /// <summary>
            /// Reloads the static factor from saved app state, so each adapter, and a new one is
            /// made every time the menu opens, starts from the persisted value.
            /// </summary>
            public ModuleMenuListAdapter()
            {
                analyticsManager = QContext.AnalyticsManager;
                stateManager = QLocalStateManager.Instance;
                fontSizeScaleFactor = stateManager.CurrentAppState.ModuleFontSizeScaleFactor;
            }

            /// <summary>
            /// The rows carry no data objects, so the item is always null and the id always 0; the
            /// popup only hosts the views.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                return 0;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                if (convertView == null && position == 1)
                {
                    convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.module_menu_adjust_text_size, null);


                    // Unsubscribing before the button fields are overwritten detaches the handlers
                    // from any earlier pair of buttons, so only the newly inflated pair calls back
                    // after AddEvents.
                    RemoveEvents();
                    decreaseFontSizeButton = convertView.FindViewById<Button>(Resource.Id.decrease_font_size_button);
                    increaseFontSizeButton = convertView.FindViewById<Button>(Resource.Id.increase_font_size_button);
                    AddEvents();

                    // Sets the enabled state and colours of the new buttons from the saved factor
                    // before they are first shown.
                    UpdateFontButtonSizingState();
                }
                else if (convertView == null && position == 0)
                {
                    convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.module_menu_adjust_text_size_result, null);
                    resultingTextView = convertView.FindViewById<TextView>(Resource.Id.module_menu_text_size_result);
                    UpdateFontSize();
                }

                return convertView;
            }

            private void AddEvents()
            {
                decreaseFontSizeButton.Click += DecreaseFontSizeButton_Click;
                increaseFontSizeButton.Click += IncreaseFontSizeButton_Click;
            }

            private void IncreaseFontSizeButton_Click(object sender, EventArgs e)
            {
                IncreaseFontSize();
                UpdateFontButtonSizingState();
            }

            private void DecreaseFontSizeButton_Click(object sender, EventArgs e)
            {
                DecreaseFontSize();
                UpdateFontButtonSizingState();
            }

            /// <summary>
            /// When the adapter is disposed explicitly, the button handlers are also detached so
            /// the buttons no longer call into it.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    RemoveEvents();
                }
            }

            /// <summary>
            /// The null checks cover the case where row 1 was never inflated. The popup's dismiss
            /// handler also calls this method.
            /// </summary>
            internal void RemoveEvents()
            {
                if (decreaseFontSizeButton != null)
                    decreaseFontSizeButton.Click -= DecreaseFontSizeButton_Click;
                if (increaseFontSizeButton != null)
                    increaseFontSizeButton.Click -= IncreaseFontSizeButton_Click;
            }

            /// <summary>
            /// Starts from 18 and multiplies by 0.9 or 1.1 once per step, so the steps compound.
            /// Factor 2 gives 18*1.1*1.1 = 21.78, factor -3 gives 18*0.729 ≈ 13.12, and the limits
            /// give about 46.7 and 6.3. It needs resultingTextView, which is set only when GetView
            /// builds row 0.
            /// </summary>
            private void UpdateFontSize()
            {
                if (fontSizeScaleFactor == 0)
                {
                    resultingTextView.TextSize = 18f;
                }
                else if (fontSizeScaleFactor < 0)
                {
                    var size = 18f;
                    for (int i = 0; i < Math.Abs(fontSizeScaleFactor); i++)
                        size *= 0.9f;
                    resultingTextView.TextSize = size;
                }
                else
                {
                    var size = 18f;
                    for (int i = 0; i < Math.Abs(fontSizeScaleFactor); i++)
                        size *= 1.1f;
                    resultingTextView.TextSize = size;
                }

                resultingTextView.Invalidate();
            }

            /// <summary>
            /// Copies the factor into the current app state and saves it.
            /// UpdateFontButtonSizingState and the next adapter's constructor read the value back
            /// from there.
            /// </summary>
            private void Synchronize()
            {
                var appState = stateManager.CurrentAppState;
                appState.ModuleFontSizeScaleFactor = fontSizeScaleFactor;
                stateManager.SaveAppState(appState);
            }

            /// <summary>
            /// The steps run in order: check the limit, decrement, resize the sample, save, notify
            /// the activity, then log. At -10 the check 9 steps down fails (-11 &lt; -10), and the
            /// method returns with no save, notification or event.
            /// </summary>
            internal void DecreaseFontSize()
            {
                if (fontSizeScaleFactor - 1 < FontSizeScaleFactorLowerLimit)
                    return;

                fontSizeScaleFactor--;
                UpdateFontSize();
                // The save happens before the activity is notified, so the stored state already
                // holds the new factor when ModuleFontSizeHasChanged is raised.
                Synchronize();

                ((QAndroidContext.CurrentContext as QDocumentReadingActivity)).ModuleFontSizeChanged();

                // Value is the factor after the step, for example "-3".
                analyticsManager.Enqueue(new QClientAnalyticsEvent()
                {
                    Entity = QAnalyticsEventEntity.FontSizeDecrease.ToString(),
                    ViewName = viewName,
                    Action = QAnalyticsEventAction.ValueChanged.ToString(),
                    Value = fontSizeScaleFactor.ToString()
                });
            }

            /// <summary>
            /// Mirrors DecreaseFontSize. At 10 the check 11 &gt; 10 makes it return with no side
            /// effects.
            /// </summary>
            internal void IncreaseFontSize()
            {
                if (fontSizeScaleFactor + 1 > FontSizeScaleFactorUpperLimit)
                    return;

                fontSizeScaleFactor++;
                UpdateFontSize();
                Synchronize();

                ((QAndroidContext.CurrentContext as QDocumentReadingActivity)).ModuleFontSizeChanged();

                analyticsManager.Enqueue(new QClientAnalyticsEvent()
                {
                    Entity = QAnalyticsEventEntity.FontSizeIncrease.ToString(),
                    ViewName = viewName,
                    Action = QAnalyticsEventAction.ValueChanged.ToString(),
                    Value = fontSizeScaleFactor.ToString()
                });
            }

            /// <summary>
            /// Reads the factor from the saved state through a local variable that shadows the
            /// field, so it has to run after Synchronize, as the click handlers do. For example, at
            /// 9 both buttons are enabled; after one increase the factor is 10, 11 &gt; 10 holds,
            /// and increase turns grey and disabled.
            /// </summary>
            private void UpdateFontButtonSizingState()
            {
                var fontSizeScaleFactor = stateManager.CurrentAppState.ModuleFontSizeScaleFactor;
                var blackColor = Color.Black;
                var disabledColor = Color.LightGray;

                if (fontSizeScaleFactor - 1 < FontSizeScaleFactorLowerLimit)
                {
                    decreaseFontSizeButton.Enabled = false;
                    decreaseFontSizeButton.SetTextColor(disabledColor);
                }
                else
                {
                    decreaseFontSizeButton.Enabled = true;
                    decreaseFontSizeButton.SetTextColor(blackColor);
                }

                if (fontSizeScaleFactor + 1 > FontSizeScaleFactorUpperLimit)
                {
                    increaseFontSizeButton.Enabled = false;
                    increaseFontSizeButton.SetTextColor(disabledColor);
                }
                else
                {
                    increaseFontSizeButton.Enabled = true;
                    increaseFontSizeButton.SetTextColor(blackColor);
                }
            }


            private class ModuleMenuViewHolder : RecyclerView.ViewHolder
            {
                public ModuleMenuViewHolder(View itemView) : base(itemView)
                {
                }
            }


        }

        #region Events

        /// <summary>
        /// Raised from OnConfigurationChanged with the new configuration.
        /// </summary>
        public event EventHandler<Android.Content.Res.Configuration> OnScreenOrientationChanged;

        /// <summary>
        /// Raised in OnDestroy before base.OnDestroy and before the pager and document are torn
        /// down, so handlers can still reach them.
        /// </summary>
        public event EventHandler OnDocumentReadingActivityCleanup;

        /// <summary>
        /// Raised after OnPause has cleared QContext.CurrentDocument and QContext.ViewPager.
        /// </summary>
        public event EventHandler OnDocumentReadingActivityPaused;

        /// <summary>
        /// Raised on every user touch or key event that reaches the activity.
        /// </summary>
        public event EventHandler OnDocumentReadingActivityInteraction;

        /// <summary>
        /// Raised through DeviceOrientationChanged only when the coarse portrait or landscape
        /// reading changes.
        /// </summary>
        public event EventHandler<Orientation> OnDeviceOrientationChanged;

        /// <summary>
        /// Raised once for each accepted step of the text-size factor, never when a limit blocks
        /// the step.
        /// </summary>
        public event EventHandler ModuleFontSizeHasChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Stays null until OnCreate's asynchronous load finishes and the activity is not
        /// finishing, and becomes null again in OnDestroy.
        /// </summary>
        public QDocumentRoot Document
        {
            get
            {
                return document;
            }
        }

        public override string ViewName => viewName;

        #endregion

        #region Private Constants
        private const string viewName = "Module";
        /// <summary>
        /// Extra keys that launching code sets. OnCreate checks them in this order: document id,
        /// serialized record, XML URL, then the callout flag.
        /// </summary>
        public const string FILE_URL_KEY = "XML_FILE_URL";
        public const string DOCUMENT_RECORD_KEY = "DOCUMENT_RECORD";
        public const string DOCUMENT_ID_KEY = "DOCUMENT_RECORD_ID";
        public const string DOCUMENT_REFERENCE_KEY = "DOCUMENT_REFERENCE";
        public const string DOCUMENT_ENTITY_NAME_KEY = "DOCUMENT_ENTITY_NAME";
        public const string DOCUMENT_REFERRING_DOCUMENT_KEY = "DOCUMENT_REFERRING_DOCUMENT";
        public const string MODULE_CALLOUT_KEY = "IS_A_MODULE_CALLOUT";
        /// <summary>
        /// Base sizes in dp; the static constructor turns them into pixels once.
        /// </summary>
        private const int baseModuleMenuWidthInDp = 200;
        private const float baseModuleMenuItemHeightInDp = 66.666f;
        /// <summary>
        /// Computed once per process from the density of QAndroidContext.CurrentContext when the
        /// type is first used.
        /// </summary>
        private static readonly int moduleMenuWidth;
        private static readonly int moduleMenuHeight;
        internal const int menuItemCount = 2;
        #endregion

        #region Private Fields

        private QViewPager viewPager;
        private QViewPagerAdapter viewPagerAdapter;
        private IMenuItem pageNumbersMenuItem;
        private IMenuItem moduleMenuItem;
        private View moduleMenuItemView;
        private string xmlUrl;
        private string documentRecord;
        private string documentId;
        private bool isCalloutActivity;
        private QDocumentRoot document;
        private IQAnalyticsManager analyticsManager;
        /// <summary>
        /// The last scroll state seen, used by OnPageScrollStateChanged to spot a drag followed by
        /// settling.
        /// </summary>
        private int previousState;
        /// <summary>
        /// Filled only from the launch intent, so after a recreate from a saved bundle it stays
        /// null.
        /// </summary>
        private Guid? referringDocumentId;
        private OrientationEventListener orientationEventListener;
        private ListPopupWindow moduleMenu;
        private ModuleMenuListAdapter moduleMenuListAdapter;
        #endregion

        #region Constructors

        /// <summary>
        /// With DensityDpi 480 the ratio is 3, which gives a width of 600 px and a row height of
        /// 199 px, because 199.998 is truncated by the int cast.
        /// </summary>
        static QDocumentReadingActivity()
        {
            moduleMenuWidth = (int)ConvertDpToPixel(baseModuleMenuWidthInDp, QAndroidContext.CurrentContext);
            moduleMenuHeight = (int)ConvertDpToPixel(baseModuleMenuItemHeightInDp, QAndroidContext.CurrentContext);
        }
        #endregion

        #region Activity Lifecycle Members

        /// <summary>
        /// async void: base.OnCreate runs first, and the rest can go on after the awaits. Values
        /// come from the intent on first creation and from the saved bundle on recreate. The bundle
        /// branch restores neither referringDocumentId nor entityName, so those keep their
        /// defaults.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            analyticsManager = QContext.Container.Resolve<IQAnalyticsManager>();
            string reference = null;
            QAnalyticsEventEntity entityName = QAnalyticsEventEntity.Page;
            QDocumentRoot document = null;

            if (savedInstanceState == null)
            {

                xmlUrl = Intent.GetStringExtra(FILE_URL_KEY);
                documentRecord = Intent.GetStringExtra(DOCUMENT_RECORD_KEY);
                documentId = Intent.GetStringExtra(DOCUMENT_ID_KEY);
                isCalloutActivity = Intent.GetBooleanExtra(MODULE_CALLOUT_KEY, false);
                if (Intent.HasExtra(DOCUMENT_REFERENCE_KEY))
                    reference = Intent.GetStringExtra(DOCUMENT_REFERENCE_KEY);
                if (Intent.HasExtra(DOCUMENT_ENTITY_NAME_KEY))
                    Enum.TryParse(Intent.GetStringExtra(DOCUMENT_ENTITY_NAME_KEY), out entityName);
                // new Guid throws FormatException if the extra is not a valid GUID string.
                referringDocumentId = Intent.HasExtra(DOCUMENT_REFERRING_DOCUMENT_KEY) ? new Guid(Intent.GetStringExtra(DOCUMENT_REFERRING_DOCUMENT_KEY)) : default(Guid?);
            }
            else
            {
                xmlUrl = savedInstanceState.GetString(FILE_URL_KEY);
                documentRecord = savedInstanceState.GetString(DOCUMENT_RECORD_KEY);
                documentId = savedInstanceState.GetString(DOCUMENT_ID_KEY);
                if (savedInstanceState.ContainsKey(DOCUMENT_REFERENCE_KEY))
                    reference = savedInstanceState.GetString(DOCUMENT_REFERENCE_KEY);
                if (savedInstanceState.ContainsKey(MODULE_CALLOUT_KEY))
                    isCalloutActivity = savedInstanceState.GetBoolean(MODULE_CALLOUT_KEY);
            }

            if (!string.IsNullOrEmpty(documentId))
            {
                // The Linked event is sent only when the target id is not among the local modules
                // and a referrer exists. It is filed under the referring module, with the target
                // id as its value.
                if (QContext.LibraryManager.LocalModules.FirstOrDefault(m => m.ID == Guid.Parse(documentId)) == null && referringDocumentId != null)
                {
                    analyticsManager.Enqueue(new QClientAnalyticsEvent()
                    {
                        ModuleId = referringDocumentId,
                        ViewName = viewName,
                        Action = QAnalyticsEventAction.Linked.ToString(),
                        Entity = entityName.ToString(),
                        Value = documentId
                    });
                }

                document = await QContext.LibraryManager.LoadDocument(Guid.Parse(documentId), true);
            }
            else if (!string.IsNullOrEmpty(documentRecord))
            {
                document = await QContext.LibraryManager.LoadDocument(QDocumentRecord.Deserialize(documentRecord).ID, false);

            }
            else if (!string.IsNullOrEmpty(xmlUrl))
            {
                // The XML source is loaded synchronously, without an await.
                document = QTestPage.LoadDocumentFromXml(xmlUrl);
            }
            else if (isCalloutActivity)
            {
                // A callout reuses the document root kept on QAndroidContext instead of loading
                // one.
                document = QAndroidContext.CalloutDocumentRoot;
            }
            else
            {
                QLog.Write(this, $"No document has been specified for this QDocumentReadingActivity, through {DOCUMENT_RECORD_KEY} or {FILE_URL_KEY} bundle keys.", QLogLevel.Error);
            }

            // The activity may have been finished while the load was awaited. In that case the
            // loaded document is closed and nothing is shown.
            if (IsFinishing)
            {
                document?.Close();
                return;
            }

            // The field is assigned only after the finishing check, so Document stays null for an
            // activity that is finishing.
            this.document = document;

            if (document != null)
            {
                viewPager = new QViewPager(this, entityName);

                var container = FindViewById<FrameLayout>(Resource.Id.toolbar_container_id);
                container.AddView(viewPager);

                QContext.CurrentDocument = document;
                QContext.ViewPager = viewPager;
                // The lookup may also output a bindable, which GotoPage receives. Page numbers
                // here are one-based, so a result of 0 or less falls back to page 1.
                int pageNumber = document.GetReferencedPage(reference, out IQBindable bindable);

                if (pageNumber <= 0)
                    pageNumber = 1;

                var actionbar = SupportActionBar;
                if (actionbar != null)
                    actionbar.Title = document.Model.Metadata.Title.Text;

                viewPagerAdapter = new QViewPagerAdapter(this.SupportFragmentManager, document.Pages);
                viewPager.Adapter = viewPagerAdapter;
                // The adapter is attached before the subscriptions. OnPageChanged keeps the
                // toolbar page counter current, and this activity's listener callbacks handle
                // swipe analytics.
                viewPager.SubscribeToAdapterPageChangedEvent();
                viewPager.AddOnPageChangeListener(this);
                viewPager.OnPageChanged += ViewPager_OnPageChanged;

                analyticsManager.Enqueue(new QClientAnalyticsEvent()
                {
                    ModuleId = QContext.CurrentDocument?.LearningModuleId,
                    ViewName = viewName,
                    Action = QAnalyticsEventAction.Instantiated.ToString(),
                    Entity = entityName.ToString(),
                    Value = pageNumber.ToString()
                });
                // The Instantiated event is queued before navigating, and its value is the
                // starting page number.
                viewPager.GotoPage(pageNumber, entityName.ToString(), bindable);

                orientationEventListener = new QOrientationEventListener(this);
                orientationEventListener.Enable();

                // Sized for the two adapter rows. It is created only when a document loaded, so
                // OnMenuItemClick ignores the menu button otherwise.
                moduleMenu = new ListPopupWindow(this)
                {
                    Height = moduleMenuHeight*2,
                    Width = moduleMenuWidth,
                    Modal = true
                };
            }
            else
            {
                // With no document, pending alerts are awaited before the activity closes itself.
                await QAlertService.WaitForAlertsAsync();

                Finish();
            }
        }

        /// <summary>
        /// The null checks cover a menu that is built before the document has loaded; later page
        /// changes set the counter through ViewPager_OnPageChanged. The +1 turns the pager's
        /// zero-based page into the one-based number shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.module_menu, menu);

            pageNumbersMenuItem = menu.FindItem(Resource.Id.module_page_numbers_id);
            if (viewPager != null && QContext.CurrentDocument != null)
                UpdatePageNumberDisplay(viewPager.CurrentPage + 1, QContext.CurrentDocument.Pages.Count);

            moduleMenuItem = menu.FindItem(Resource.Id.module_menu_button_id);
            moduleMenuItem.SetOnMenuItemClickListener(this);
            // Posting defers the lookup until after the action bar has laid out the item's view,
            // which becomes the popup's anchor.
            new Handler().Post(() =>
            {
                moduleMenuItemView = this.FindViewById(Resource.Id.module_menu_button_id);
            });

            return true;
        }

        /// <summary>
        /// Only a popup that is showing is redrawn: it is dismissed, which fires its DismissEvent
        /// handler, then shown again on the UI thread about 10 ms later so it is placed for the new
        /// configuration.
        /// </summary>
        private void RedrawModuleMenu()
        {
            if (moduleMenu != null && moduleMenu.IsShowing)
            {
                moduleMenu.Dismiss();
                System.Threading.Tasks.Task.Run(async () =>
                {
                    System.Threading.Thread.Sleep(10);
                    RunOnUiThread(() =>
                    {
                        moduleMenu.Show();
                    });
                });
            }
        }

        /// <summary>
        /// Called by the menu adapter after each accepted text-size step.
        /// </summary>
        public void ModuleFontSizeChanged()
        {
            ModuleFontSizeHasChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes this activity's document and pager the global current ones again and re-triggers
        /// the active page with false. It resumes audio if a service resolves and invalidates every
        /// plot in the model tree so each one redraws.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            QContext.CurrentDocument = this.document;
            QContext.CurrentDocument?.ActivePage?.TriggerActivatedEvents(false);
            QContext.ViewPager = viewPager;

            var audioService = QContext.Container.Resolve<IQAudioService>();
            if(audioService != null)
                audioService.Resume();

            if (document != null && document.Model != null)
                GetAllPlots(document.Model)
                    .ForEach(p => p.Invalidate(null, null));
        }

        /// <summary>
        /// Collects plots recursively: a group's own plots come first, then its subgroups' plots
        /// depth-first. For a root with plot A and group G holding plot B, the result is A, B.
        /// Children are read only when the sequence is enumerated.
        /// </summary>
        private IEnumerable<IQModelPlot> GetAllPlots(IQModelGroup modelGroup)
        {
            var plots = modelGroup.Children.OfType<IQModelPlot>();

            foreach (var g in modelGroup.Children.OfType<IQModelGroup>())
                plots = plots.Concat(GetAllPlots(g));

            return plots;
        }

        /// <summary>
        /// The reverse of OnResume. The active page is triggered with true before
        /// QContext.CurrentDocument is cleared, because it is reached through that property.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            var audioService = QContext.Container.Resolve<IQAudioService>();
            if(audioService != null)
                audioService.Pause();

            QContext.CurrentDocument?.ActivePage?.TriggerActivatedEvents(true);
            QContext.CurrentDocument = null;
            QContext.ViewPager = null;

            OnDocumentReadingActivityPaused?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Runs in order: stop the orientation listener, raise the cleanup event, call base, detach
        /// and dispose the pager, then close and drop the document.
        /// </summary>
        protected override void OnDestroy()
        {
            if (orientationEventListener != null)
            {
                orientationEventListener.Disable();
                orientationEventListener.Dispose();
                orientationEventListener = null;
            }

            OnDocumentReadingActivityCleanup?.Invoke(this, new EventArgs());
            base.OnDestroy();
            if (viewPager != null)
            {
                viewPager.OnPageChanged -= ViewPager_OnPageChanged;
                viewPager.UnsubscribeFromAdapterPageChangedEvent();
                viewPager.Dispose();
                viewPager = null;
            }

            document?.Close();
            document = null;
        }

        /// <summary>
        /// Only the URL, record, id and callout flag are saved; OnCreate's bundle branch reads them
        /// back.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutString(FILE_URL_KEY, xmlUrl);
            outState.PutString(DOCUMENT_RECORD_KEY, documentRecord);
            outState.PutString(DOCUMENT_ID_KEY, documentId);
            outState.PutBoolean(MODULE_CALLOUT_KEY, isCalloutActivity);
        }

        /// <summary>
        /// Called in place of recreation for the changes declared on the attribute. Listeners
        /// receive the new configuration, and an open module menu is shown again.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            OnScreenOrientationChanged?.Invoke(this, newConfig);
            RedrawModuleMenu();
        }

        #endregion

        #region Parent Activity Members

        /// <summary>
        /// Connects the location client for each fine-location permission that was granted, then
        /// passes the result on to the base class.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length; i++)
            {
                if (permissions[i] == Android.Manifest.Permission.AccessFineLocation && grantResults[i] == Permission.Granted)
                {
                    QAndroidSensors.Instance.ConnectLocationClient();
                }
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Logs a return to the library, with the referring document id as the value, or null when
        /// there is none, before normal back handling.
        /// </summary>
        public override void OnBackPressed()
        {
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ModuleId = QContext.CurrentDocument?.LearningModuleId,
                ViewName = "Library",
                Action = QAnalyticsEventAction.Return.ToString(),
                Entity = QAnalyticsEventEntity.LibraryCell.ToString(),
                Value = referringDocumentId?.ToString()
            });

            base.OnBackPressed();
        }



        public override void OnUserInteraction()
        {
            OnDocumentReadingActivityInteraction?.Invoke(this, new EventArgs());
            base.OnUserInteraction();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The event's page number is zero-based, so one is added before it is displayed.
        /// </summary>
        private void ViewPager_OnPageChanged(object sender, QPageChangedEventArgs e)
        {
            UpdatePageNumberDisplay(e.NewPageNumber + 1, e.TotalPages);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the title to a counter such as "3/12". It does nothing until OnCreateOptionsMenu
        /// has found the menu item.
        /// </summary>
        private void UpdatePageNumberDisplay(int currentPageNumber, int totalPages)
        {
            if (pageNumbersMenuItem != null)
                pageNumbersMenuItem.SetTitle(string.Format("{0}/{1}", currentPageNumber, totalPages));
        }

        #endregion


        /// <summary>
        /// Logs a page event only on a move from dragging straight to settling, so a drag released
        /// into a settle is counted once. Page changes made without a drag are not logged here.
        /// </summary>
        public void OnPageScrollStateChanged(int state)
        {
            if (previousState == ViewPager.ScrollStateDragging && state == ViewPager.ScrollStateSettling)
            {

                analyticsManager.Enqueue(new QClientAnalyticsEvent()
                {
                    ModuleId = QContext.CurrentDocument?.LearningModuleId,
                    ViewName = QAnalyticsEventView.Module.ToString(),
                    Action = QAnalyticsEventAction.Instantiated.ToString(),
                    Entity = QAnalyticsEventEntity.Page.ToString(),
                    Value = (viewPager.CurrentPage + 1).ToString()
                });
            }

            previousState = state;
        }

        /// <summary>
        /// No action is needed for scroll offsets or selection; page changes reach the toolbar
        /// through QViewPager.OnPageChanged.
        /// </summary>
        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
        }

        /// <summary>
        /// Gives static access to the same view name as the ViewName property.
        /// </summary>
        public static string GetViewName()
        {
            return viewName;
        }

        public void DeviceOrientationChanged(Orientation newOrientation)
        {
            OnDeviceOrientationChanged?.Invoke(this, newOrientation);
        }

        /// <summary>
        /// Turns raw sensor degrees into portrait or landscape and passes on only the changes to
        /// the activity.
        /// </summary>
        private class QOrientationEventListener : OrientationEventListener
        {
            /// <summary>
            /// A weak reference, so the listener does not keep a destroyed activity alive; the
            /// getter returns null once the activity has been collected.
            /// </summary>
            private WeakReference<QDocumentReadingActivity> documentReadingActivity;
            Orientation lastOrientation;

            private QDocumentReadingActivity DocumentReadingActivity
            {
                get
                {
                    documentReadingActivity.TryGetTarget(out QDocumentReadingActivity result);
                    return result;
                }
                set
                {
                    documentReadingActivity = new WeakReference<QDocumentReadingActivity>(value);
                }
            }

            public QOrientationEventListener(Android.Content.Context context)
                : base(context)
            {
                DocumentReadingActivity = context as QDocumentReadingActivity;
            }

            /// <summary>
            /// Negative readings, where the orientation can't be determined, are ignored. The bands
            /// are 0–45 portrait, 46–135 landscape, 136–225 portrait, 226–315 landscape, and above
            /// that portrait. For example, 100 gives Landscape and 350 gives Portrait.
            /// </summary>
            public override void OnOrientationChanged(int orientation)
            {
                if (orientation < 0)
                    return;

                Orientation newOrientation = Orientation.Undefined;
                if (orientation <= 45)
                    newOrientation = Orientation.Portrait;
                else if (orientation <= 135)
                    newOrientation = Orientation.Landscape;
                else if (orientation <= 225)
                    newOrientation = Orientation.Portrait;
                else if (orientation <= 315)
                    newOrientation = Orientation.Landscape;
                else
                    newOrientation = Orientation.Portrait; // (orientation <= 360°)

                // lastOrientation starts at the enum's default value, so the first valid reading
                // is always passed on.
                if(newOrientation != lastOrientation)
                {
                    lastOrientation = newOrientation;
                    if (DocumentReadingActivity != null)
                    {
                        DocumentReadingActivity.DeviceOrientationChanged(newOrientation);
                    }
                }
            }

            /// <summary>
            /// Stops sensor updates and drops the activity reference before the base disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                Disable();
                documentReadingActivity = null;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Every opening builds a new adapter, which reloads the saved factor, and adds a dismiss
        /// handler that detaches the button events and logs the dismissal. Returning true consumes
        /// the click, and false leaves other item ids to normal handling.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.module_menu_button_id && moduleMenu != null)
            {
                moduleMenuListAdapter = new ModuleMenuListAdapter();
                moduleMenu.SetAdapter(moduleMenuListAdapter);
                moduleMenu.DismissEvent += (a, b) =>
                {
                    moduleMenuListAdapter.RemoveEvents();
                    analyticsManager.Enqueue(new QClientAnalyticsEvent()
                    {
                        Entity = QAnalyticsEventEntity.ModuleMenu.ToString(),
                        ViewName = "ModuleMenu",
                        Action = QAnalyticsEventAction.Dismiss.ToString()
                    });
                };
                moduleMenu.AnchorView = moduleMenuItemView;
                moduleMenu.Show();

                analyticsManager.Enqueue(new QClientAnalyticsEvent()
                {
                    Entity = QAnalyticsEventEntity.ModuleMenu.ToString(),
                    ViewName = "ModuleMenu",
                    Action = QAnalyticsEventAction.Opened.ToString()
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes px = dp × DensityDpi / 160; for example, 200 dp at 320 dpi gives 400 px.
        /// </summary>
        private static float ConvertDpToPixel(float dp, Android.Content.Context context)
        {
            float screenDpiRatio = (int)context.Resources.DisplayMetrics.DensityDpi / 160f;

            return dp * screenDpiRatio;
        }

        /// <summary>
        /// The inverse of ConvertDpToPixel: 400 px at 320 dpi gives 200 dp.
        /// </summary>
        private static float ConvertPixelsToDp(float px, Android.Content.Context context)
        {
            float screenDpiRatio = (int)context.Resources.DisplayMetrics.DensityDpi / 160f;

            return px / screenDpiRatio;
        }
    }
}
