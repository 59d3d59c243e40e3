/*
 * Shows the account options as an expandable list of switch rows, one section per entry in a
 * QOptionItemList, styled as a dialog. The adapter inflates each row for its option type, reads
 * the starting switch position from the current app state and attaches a CheckedChange handler
 * that writes the new value back and saves the app state. Tapping a row anywhere is forwarded to
 * its switch. The adapter keeps the anonymous-usage and mobile-data switches so that turning
 * anonymous usage off greys out and disables the mobile-data row and flushes analytics to file.
 * Handlers alert when the device is offline but still save locally, and the email-consent handler
 * also sends the consent flags to the account manager in the background.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Cyvator.qdex.Play.Core.Settings;
using Unity;
using Cyvator.qdex.Core;
using Android.Graphics.Drawables;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Account;
using System.Threading.Tasks;

namespace Cyvator.qdex.Play.Droid.Activities
{
    /// <summary>
    /// Declaring these configuration changes keeps Android from recreating the activity on rotation
    /// or keyboard changes, so the adapter and the switch references it holds survive them.
    /// </summary>
    [Activity(Label = "Account Options", Theme = "@style/Theme.Dialog", WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class QAccountOptionsActivity : QNativeActivityBase
    {
        private const string viewName = "Options";
        private ExpandableListView accountOptionsList;

        public override string ViewName { get { return viewName; } }

        /// <summary>
        /// No progress bar, root view or scroll view is handed to the base activity for this
        /// screen.
        /// </summary>
        public override ProgressBar ProgressBar => null;

        public override View RootView => null;

        public override ScrollView ScrollView => null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Phones get a full-screen dialog theme and tablets keep the dialog theme from the
            // attribute. It is set before SetContentView so the inflated layout uses it.
            if (!QContext.Device.IsTablet)
            {
                SetTheme(Resource.Style.Theme_FullScreenDialog);
            }

            this.SetContentView(Resource.Layout.account_options_activity);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.settings_toolbar_id);

            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            accountOptionsList = FindViewById<ExpandableListView>(Resource.Id.account_options_list);
            accountOptionsList.Clickable = true;
            accountOptionsList.SetAdapter(new AccountOptionsListAdapter(this));
            accountOptionsList.ChildClick += AccountOptionsList_ChildClick;
            // Removing the group indicator drops the expand arrow; with GetGroupView expanding
            // each group, sections read as fixed headers.
            accountOptionsList.SetGroupIndicator(null);
        }

        /// <summary>
        /// PerformClick toggles the switch and fires its CheckedChange handler, so tapping the row
        /// does the same as tapping the switch.
        /// </summary>
        private void AccountOptionsList_ChildClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            Switch settingsSwitch = e.ClickedView.FindViewById<Switch>(Resource.Id.settings_list_cell_switch);

            settingsSwitch.PerformClick();
        }

        /// <summary>
        /// Supplies section headers and switch rows from DataSource and holds the per-option change
        /// handlers.
        /// </summary>
        private class AccountOptionsListAdapter : BaseExpandableListAdapter
        {
            private Context context;
            /// <summary>
            /// Scratch references overwritten each time a row is inflated; they point at the most
            /// recently inflated row only.
            /// </summary>
            private Switch optionsSwitch;
            private TextView optionsTitle;

            /// <summary>
            /// Kept so the anonymous-usage setting can enable or disable the mobile-data row; these
            /// stay null until those rows are inflated.
            /// </summary>
            private Switch anonUsageDataSwitch;
            private Switch uploadUsingMobileDataSwitch;
            private TextView uploadUsingMobileDataText;

            /// <summary>
            /// Lazy, so the account manager is resolved from the container only on the first
            /// email-consent change.
            /// </summary>
            private Lazy<IQAccountManager> accountManager;

            public QOptionItemList DataSource { get; set; }

            public AccountOptionsListAdapter(Context context)
            {
                this.context = context;
                this.DataSource = new QOptionItemList();

                accountManager = new Lazy<IQAccountManager>(() => { return QContext.Container.Resolve<IQAccountManager>(); });
            }

            public override int GroupCount => DataSource.Sections.Count;

            /// <summary>
            /// Ids are plain positions, so they are not stable across data changes.
            /// </summary>
            public override bool HasStableIds => false;

            /// <summary>
            /// Returns the option's title rather than the option item.
            /// </summary>
            public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
            {
                return DataSource.Sections[groupPosition].Items[childPosition].Title;
            }

            public override long GetChildId(int groupPosition, int childPosition)
            {
                return childPosition;
            }


            public override int GetChildrenCount(int groupPosition)
            {
                return DataSource.Sections[groupPosition].Items.Count;
            }

            /// <summary>
            /// Builds or reuses the switch row for one option, then re-syncs the mobile-data row
            /// when the last row of the Privacy section is drawn.
            /// </summary>
            public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
            {
                QOptionItem item = DataSource.Sections[groupPosition].Items[childPosition];

                // Values and CheckedChange handlers are attached only when a row is first
                // inflated, so a recycled convertView built for another option type is not reused:
                // it would keep that option's title, value and handler.
                if (convertView == null || convertView.Tag?.ToString() != item.Type.ToString())
                {
                    convertView = (context.GetSystemService(Activity.LayoutInflaterService) as LayoutInflater).Inflate(Resource.Layout.settings_list_switch_cell, null);
                    // The type name stored here is what the reuse check compares on the next call.
                    convertView.Tag = item.Type.ToString();

                    optionsSwitch = convertView.FindViewById<Switch>(Resource.Id.settings_list_cell_switch);
                    optionsTitle = convertView.FindViewById<TextView>(Resource.Id.settings_list_cell_title);

                    optionsTitle.Text = item.Title;
                    optionsSwitch.Checked = true; // Just for the starting position.
                    optionsSwitch.Focusable = false;

                    // Each case below sets Checked before attaching its handler, so loading the
                    // stored value does not fire that handler. For example, with
                    // IsEmailConsentGiven true, the email switch starts on and nothing is sent.
                    var appState = QContext.StateManager.CurrentAppState;

                    switch (item.Type)
                    {
                        case QOptionItemType.SubscribeToEmail:
                            optionsSwitch.Checked = appState.IsEmailConsentGiven;
                            optionsSwitch.CheckedChange += SubscribeToEmail_CheckedChange;
                            break;

                        case QOptionItemType.SendAnonymousUsageData:
                            optionsSwitch.Checked = appState.SendAnonymousUsageData;
                            optionsSwitch.CheckedChange += SendAnonymousUsage_CheckedChange;
                            // Remembered for UpdateMobileDataRow and the anonymous-usage handler.
                            anonUsageDataSwitch = optionsSwitch;
                            break;

                        case QOptionItemType.UploadUsageDataUsingMobileConnection:
                            optionsSwitch.Checked = appState.UploadAnalyticsOverMobileConnection;
                            optionsSwitch.CheckedChange += UploadUsageStatistics_CheckedChange;
                            uploadUsingMobileDataSwitch = optionsSwitch;
                            // Remembered so its title colour can be greyed along with the switch.
                            uploadUsingMobileDataText = optionsTitle;
                            break;

                        case QOptionItemType.ShowDebugMessages:
                            optionsSwitch.Checked = appState.DisplayExceptionMessagesInAlerts;
                            optionsSwitch.CheckedChange += DisplayDebugMessages_CheckedChange;
                            break;

                        // This row always starts off and stores nothing; any toggle, on or off,
                        // resets the feedback workflow state, and does nothing if there is no
                        // QFeedbackManager instance.
                        case QOptionItemType.ResetFeedbackWorkflowState:
                            optionsSwitch.Checked = false;
                            optionsSwitch.CheckedChange += (a, b) =>
                            {
                                QFeedbackManager.Instance?.ResetFeedbackState(true);
                            };
                            break;

                        case QOptionItemType.ShowFeedbackDebugMessages:
                            optionsSwitch.Checked = QContext.StateManager.CurrentAppState.DisplayFeedbackWorkflowMessages;
                            optionsSwitch.CheckedChange += (a, b) =>
                            {
                                QContext.StateManager.CurrentAppState.DisplayFeedbackWorkflowMessages = b.IsChecked;
                                // Saved through QLocalStateManager.Instance rather than
                                // QContext.StateManager.
                                QLocalStateManager.Instance.SaveAppState(QContext.StateManager.CurrentAppState);
                            };
                            break;

                        // Other option types keep the title and the switch left on, with no
                        // handler attached.
                        default:
                            break;
                    }
                }

                // This runs on every draw of that row, not only on inflation. When anonymous usage
                // is off, each pass greys the mobile-data row and flushes analytics again.
                if (isLastChild && DataSource.Sections[groupPosition].Type == QOptionSectionType.Privacy)
                {
                    UpdateMobileDataRow();
                }

                return convertView;
            }

            public override Java.Lang.Object GetGroup(int groupPosition)
            {
                return DataSource.Sections[groupPosition].SectionTitle;
            }

            public override long GetGroupId(int groupPosition)
            {
                return groupPosition;
            }

            /// <summary>
            /// Header rows show the section title. The group is expanded when a header view is
            /// first inflated, so sections open expanded.
            /// </summary>
            public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
            {
                QOptionSection item = DataSource.Sections[groupPosition];

                if (convertView == null)
                {
                    convertView = (context.GetSystemService(Activity.LayoutInflaterService) as LayoutInflater).Inflate(Resource.Layout.settings_list_header, null);

                    ((ExpandableListView)parent).ExpandGroup(groupPosition);
                }

                TextView title = convertView.FindViewById<TextView>(Resource.Id.settings_list_header_title);
                title.Text = item.SectionTitle;

                return convertView;
            }

            /// <summary>
            /// While anonymous usage is off, the mobile-data row is not selectable, so ChildClick
            /// never toggles it. For example, with SendAnonymousUsageData false, a tap on that row
            /// does nothing, and every other row stays selectable.
            /// </summary>
            public override bool IsChildSelectable(int groupPosition, int childPosition)
            {
                if (DataSource.Sections[groupPosition].Items[childPosition].Type == QOptionItemType.UploadUsageDataUsingMobileConnection
                    && !QContext.StateManager.CurrentAppState.SendAnonymousUsageData)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Saves the new email consent locally even when offline, then sends it to the server.
            /// </summary>
            private void SubscribeToEmail_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                if (!QContext.Device.IsNetworkAvailable)
                {
                    // If the user has no internet at this moment, we alert them of a sync failure
                    QAlertService.Show(CoreResources.SettingsSyncFailure, CoreResources.NetworkFailureTitle, true);
                }

                var appState = QContext.StateManager.CurrentAppState;

                appState.IsEmailConsentGiven = e.IsChecked;

                QContext.StateManager.SaveAppState(appState);

                // The flags pair the stored data consent with the email consent just saved, so the
                // data consent is sent unchanged.
                var consentFlags = new QConsentFlags()
                {
                    IsDataConsentGiven = appState.IsDataConsentGiven,
                    IsEmailConsentGiven = appState.IsEmailConsentGiven
                };

                // Fire-and-forget: the handler returns at once, and the task's result and any
                // failure are not observed here.
                Task.Run(async () => { return await accountManager.Value.UpdateConsentStatus(consentFlags); }).ConfigureAwait(false);
            }

            /// <summary>
            /// Enables or disables the mobile-data row to match, flushes analytics when turned off,
            /// then saves both settings.
            /// </summary>
            private void SendAnonymousUsage_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                // Check to see if it should be enabled or not. A mobile-data row not yet inflated
                // is set by UpdateMobileDataRow when it is drawn.
                if (e.IsChecked)
                {
                    if (uploadUsingMobileDataSwitch != null)
                    {
                        uploadUsingMobileDataSwitch.Enabled = true;
                        uploadUsingMobileDataText.SetTextColor(QColor.Black.ToColor());
                    }
                }
                else
                {
                    if (uploadUsingMobileDataSwitch != null)
                    {
                        uploadUsingMobileDataSwitch.Enabled = false;
                        uploadUsingMobileDataText.SetTextColor(QColor.Gray.ToColor());
                    }

                    // Flush all analytics to file just before disabling them all.
                    QContext.Container.Resolve<IQAnalyticsManager>().FlushAnalyticsToFile();
                }


                // The alert only warns; the setting is still saved below.
                if (!QContext.Device.IsNetworkAvailable)
                {
                    QAlertService.Show(CoreResources.SettingsSyncFailure, CoreResources.NetworkFailureTitle, true);
                }

                var appState = QContext.StateManager.CurrentAppState;

                appState.SendAnonymousUsageData = e.IsChecked;
                // Takes the mobile-data value from its switch when that row exists, otherwise
                // keeps the stored value.
                appState.UploadAnalyticsOverMobileConnection = uploadUsingMobileDataSwitch?.Checked ?? appState.UploadAnalyticsOverMobileConnection;

                QContext.StateManager.SaveAppState(appState);
            }

            /// <summary>
            /// Stores whether analytics may upload over a mobile connection; an offline device only
            /// triggers the alert.
            /// </summary>
            private void UploadUsageStatistics_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                if (!QContext.Device.IsNetworkAvailable)
                {
                    QAlertService.Show(CoreResources.SettingsSyncFailure, CoreResources.NetworkFailureTitle, true);
                }

                var appState = QContext.StateManager.CurrentAppState;

                appState.UploadAnalyticsOverMobileConnection = e.IsChecked;

                QContext.StateManager.SaveAppState(appState);
            }

            /// <summary>
            /// Stores whether exception messages are shown in alerts; saved locally even when
            /// offline.
            /// </summary>
            private void DisplayDebugMessages_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                if (!QContext.Device.IsNetworkAvailable)
                {
                    QAlertService.Show(CoreResources.SettingsSyncFailure, CoreResources.NetworkFailureTitle, true);
                }

                var appState = QContext.StateManager.CurrentAppState;

                appState.DisplayExceptionMessagesInAlerts = e.IsChecked;

                QContext.StateManager.SaveAppState(appState);
            }

            /// <summary>
            /// Makes the mobile-data row match the anonymous-usage switch: black and enabled when
            /// it is on, grey and disabled when it is off. Returns early if the mobile-data row has
            /// not been inflated.
            /// </summary>
            private void UpdateMobileDataRow()
            {
                if (uploadUsingMobileDataSwitch == null)
                {
                    return;
                }

                // Check to see if it should be enabled or not.
                if (anonUsageDataSwitch.Checked)
                {
                    uploadUsingMobileDataSwitch.Enabled = true;
                    uploadUsingMobileDataText.SetTextColor(QColor.Black.ToColor());
                }
                else
                {
                    uploadUsingMobileDataSwitch.Enabled = false;
                    uploadUsingMobileDataText.SetTextColor(QColor.Gray.ToColor());

                    // Flush all analytics to file just before disabling them all.
                    QContext.Container.Resolve<IQAnalyticsManager>().FlushAnalyticsToFile();
                }
            }
        }
    }
}
