/*
 * Shows a settings screen as an expandable list. The activity builds group headers from its intent
 * flags and the app state, and a nested adapter draws each row from a static snapshot of option
 * sections. Child taps go to MenuItem_Clicked, which opens account, login or web screens and
 * queues an analytics event; taps on the version header count towards revealing a hidden section
 * whose switch and button rows change automatic login and endpoint settings. Update rebuilds the
 * snapshot, the headers and a new adapter. Group positions index both the header list and the
 * snapshot's OptionsList, so both must list sections in the same order.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Communications.Interfaces;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Play.Core.Settings;
using Android.Net;

using Unity;
using Android.Content.Res;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Util;


namespace Cyvator.qdex.Play.Droid.Activities
{
	/// <summary>
	/// Because these configuration changes are declared as handled, rotating the device or changing
	/// the keyboard or screen size does not recreate the activity, and OnCreate does not run again.
	/// </summary>
	[Activity(Label = "Settings", Theme = "@style/Theme.Dialog", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
	public class QSettingsActivity : QNativeActivityBase
	{
		/// <summary>
		/// Returned by ViewName and stamped on every analytics event this screen queues.
		/// </summary>
		const string viewName = "Settings";

		/// <summary>
		/// Intent extra read in OnCreate and defaulting to false; with both flags false no group is
		/// added and the list is empty.
		/// </summary>
		public const string SHOW_ABOUT_DETAILS_KEY = "SETTINGS_SHOW_ABOUT_DETAILS";
		public const string SHOW_ACCOUNT_DETAILS_KEY = "SETTINGS_SHOW_ACCOUNT_DETAILS";

		/// <summary>
		/// Static so the nested adapter can read it without holding the activity; each OnCreate
		/// replaces it, and Update refreshes it in place.
		/// </summary>
		static QTopLevelSettingsOptionsList optionsSnapshot;
		/// <summary>
		/// ConfigureOptionListHeaders assigns a new list, so an adapter built earlier keeps the old
		/// list; Update therefore always creates a new adapter after rebuilding the headers.
		/// </summary>
		List<string> optionsListHeader;

		ExpandableListView expandableListView;

		IQAccountManager accountManager;
		IQNotificationBar notificationBar;

		/// <summary>
		/// Built in OnCreate; DeleteAccountAlert_OnDismissed reacts when it is dismissed.
		/// </summary>
		QAlert deleteAccountWarning;

		/// <summary>
		/// Group headers come from the list passed in, child rows from the static snapshot. The
		/// adapter is also the click listener for the version header and the listener for the
		/// environment popup menu. Its widget fields stay null until the matching hidden row is
		/// inflated.
		/// </summary>
		private class SettingsExpandableListAdapter : BaseExpandableListAdapter, View.IOnClickListener, PopupMenu.IOnMenuItemClickListener
		{
			/// <summary>
			/// The fifth header tap shows the first message, and the tenth tap toggles the hidden
			/// section and resets the count.
			/// </summary>
			const int NUMBER_OF_TOUCHES_FOR_FIRST_MESSAGE = 5;
			const int NUMBER_OF_TOUCHES_FOR_SECOND_MESSAGE = 10;

			readonly List<string> optionsListHeader;
			readonly Activity context;
			IQAccountManager accountManager;
			/// <summary>
			/// Kept per adapter. Update replaces the adapter, so the count starts again at zero
			/// after every Update, including each resume.
			/// </summary>
			int numberOfHeaderTouches = 0;

			/// <summary>
			/// Captured when the hidden rows are inflated and read by the handlers below, which
			/// check for null where a row may not exist yet.
			/// </summary>
			Button downloadAllDocumentsButton;
			Switch enableSalesLoginSwitch;
			ProgressBar downloadAllDocumentsProgressBar;

			Switch enableEnvironmentChangeSwitch;
			Button changeEnvironmentButton;
			EditText changeEnvironmentEditText;
			
			public SettingsExpandableListAdapter(Activity context, List<string> optionsListHeader)
			{
				this.context = context;
				this.optionsListHeader = optionsListHeader;

				accountManager = QContext.Container.Resolve<IQAccountManager>();
			}

			public override int GroupCount
			{
				get { return optionsListHeader.Count; }
			}

			public override bool HasStableIds
			{
				// Ids are plain positions, so they are not stable when the sections change.
				get { return false; }
			}

			public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
			{
				// Returns the row's title string, not the option item itself.
				return optionsSnapshot.OptionsList[groupPosition].OptionItems[childPosition].Title;
			}

			public override long GetChildId(int groupPosition, int childPosition)
			{
				return childPosition;
			}

			public override int GetChildrenCount(int groupPosition)
			{
				return optionsSnapshot.OptionsList[groupPosition].OptionItems.Count;
			}

			/// <summary>
			/// Rows 0 to 3 of the group whose header equals the Hidden description get special
			/// layouts and handlers. Every other row uses the plain cell, and every row gets its
			/// title set below.
			/// </summary>
			public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
			{
				string title = optionsSnapshot.OptionsList[groupPosition].OptionItems[childPosition].Title;
				View view = convertView;

				// The special switch and button layouts are chosen only when a new view is
				// inflated, so a recycled convertView built for another row is not reused: it would
				// keep that row's layout and handlers.
				if (view == null || view.Tag?.ToString() != title)
				{
					LayoutInflater inflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;

					// Hidden rows are recognised by their group's header text together with the
					// child position, not by the item itself.
					if (optionsListHeader[groupPosition] == TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Hidden) && childPosition == 0)
					{
						view = inflater.Inflate(Resource.Layout.settings_list_switch_cell, null);

						enableSalesLoginSwitch = view.FindViewById<Switch>(Resource.Id.settings_list_cell_switch);

						// Index 0 shows the switch off, and any other index shows it on.
						if (QContext.StateManager.CurrentAppState.AutomaticLoginIndex == 0)
							enableSalesLoginSwitch.Checked = false;
						else
							enableSalesLoginSwitch.Checked = true;

						// Disabled and dimmed to 0.25, so here the switch only displays the
						// current setting.
						enableSalesLoginSwitch.Enabled = false;
						enableSalesLoginSwitch.Alpha = 0.25f;
					}
					else if (optionsListHeader[groupPosition] == TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Hidden) && childPosition == 1)
					{
						view = inflater.Inflate(Resource.Layout.settings_list_button_cell, null);

						downloadAllDocumentsProgressBar = view.FindViewById<ProgressBar>(Resource.Id.settings_list_cell_progress_bar);
						downloadAllDocumentsProgressBar.Indeterminate = false;

						downloadAllDocumentsButton = view.FindViewById<Button>(Resource.Id.settings_list_cell_button);
						downloadAllDocumentsButton.Text = CoreResources.DownloadAllDocumentsButtonText;
						downloadAllDocumentsButton.Enabled = enableSalesLoginSwitch.Checked;
						downloadAllDocumentsButton.Enabled = false;

						if (!downloadAllDocumentsButton.Enabled)
							downloadAllDocumentsButton.Alpha = 0.25f;
						else
							downloadAllDocumentsButton.Alpha = 1;

						// Progress from the library manager is routed to the progress bar in this
						// row, and the subscription is added each time this row is inflated.
						QContext.LibraryManager.OnModuleDownloadProgressChanged += LibraryManager_OnModuleDownloadProgressChanged;
					}
					else if (optionsListHeader[groupPosition] == TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Hidden) && childPosition == 2)
					{
						view = inflater.Inflate(Resource.Layout.settings_list_switch_cell, null);

						enableEnvironmentChangeSwitch = view.FindViewById<Switch>(Resource.Id.settings_list_cell_switch);

						if (QContext.StateManager.CurrentAppState.EnableManageEndpointChange)
							enableEnvironmentChangeSwitch.Checked = true;
						else
							enableEnvironmentChangeSwitch.Checked = false;

						// The flag is saved as soon as it is toggled. If the environment row has
						// not been inflated yet, the handler stops after saving; otherwise it
						// enables or dims that button to match.
						enableEnvironmentChangeSwitch.CheckedChange += delegate
						{
							IQAppState appState = QContext.StateManager.CurrentAppState;

							appState.EnableManageEndpointChange = enableEnvironmentChangeSwitch.Checked;

							QContext.StateManager.SaveAppState(appState);

							if (changeEnvironmentButton == null)
								return;

							changeEnvironmentButton.Enabled = enableEnvironmentChangeSwitch.Checked;

							if (!changeEnvironmentButton.Enabled)
								changeEnvironmentButton.Alpha = 0.25f;
							else
								changeEnvironmentButton.Alpha = 1;
						};
					}
					else if (optionsListHeader[groupPosition] == TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Hidden) && childPosition == 3)
					{
						// The button's text shows the endpoint type currently in use, and the
						// button is enabled only while the saved change flag is on.
						view = inflater.Inflate(Resource.Layout.settings_list_button_cell, null);
						IQHttpEndpointManager endpointManager = QContext.Container.Resolve<IQHttpEndpointManager>();

						changeEnvironmentButton = view.FindViewById<Button>(Resource.Id.settings_list_cell_button);
						changeEnvironmentButton.Text = endpointManager.CurrentType.ToString();
						changeEnvironmentButton.Enabled = QContext.StateManager.CurrentAppState.EnableManageEndpointChange;

						if (!changeEnvironmentButton.Enabled)
							changeEnvironmentButton.Alpha = 0.25f;
						else
							changeEnvironmentButton.Alpha = 1;

						// The popup's five items are made checkable and the one for the saved
						// endpoint type is checked. The index mapping is Testing 0, Staging 1,
						// Production 2, Custom 3 and Default 4, so the menu resource must list its
						// items in that order.
						changeEnvironmentButton.Click += delegate
						{
							PopupMenu popupMenu = new PopupMenu(context, changeEnvironmentButton);
							popupMenu.MenuInflater.Inflate(Resource.Menu.change_environment_menu, popupMenu.Menu);
							popupMenu.Menu.GetItem(0).SetCheckable(true);
							popupMenu.Menu.GetItem(1).SetCheckable(true);
							popupMenu.Menu.GetItem(2).SetCheckable(true);
							popupMenu.Menu.GetItem(3).SetCheckable(true);
							popupMenu.Menu.GetItem(4).SetCheckable(true);

							switch (QContext.StateManager.CurrentAppState.CurrentManageEndpointType)
							{
								case QManageEndpointType.Testing:
									popupMenu.Menu.GetItem(0).SetChecked(true);
									break;
								case QManageEndpointType.Staging:
									popupMenu.Menu.GetItem(1).SetChecked(true);
									break;
								case QManageEndpointType.Production:
									popupMenu.Menu.GetItem(2).SetChecked(true);
									break;
								case QManageEndpointType.Custom:
									popupMenu.Menu.GetItem(3).SetChecked(true);
									break;
								case QManageEndpointType.Default:
									popupMenu.Menu.GetItem(4).SetChecked(true);
									break;
								default:
									break;
							}

							// The adapter receives the chosen item in OnMenuItemClick.
							popupMenu.SetOnMenuItemClickListener(this);

							popupMenu.Show();
						};
					}
					else
						view = inflater.Inflate(Resource.Layout.settings_list_cell, null);

					// Saved so the recycling check above can tell whether a convertView was built
					// for this same title.
					view.Tag = title;
				}

				TextView cellTitle = view.FindViewById<TextView>(Resource.Id.settings_list_cell_title);
				cellTitle.Text = title;
				cellTitle.ContentDescription = title;

				return view;
			}

			public override Java.Lang.Object GetGroup(int groupPosition)
			{
				return optionsListHeader[groupPosition];
			}

			public override long GetGroupId(int groupPosition)
			{
				return groupPosition;
			}

			/// <summary>
			/// When a header view is first inflated its group is expanded, so groups start open.
			/// The click listener is attached only on that first inflation, and only to the version
			/// header.
			/// </summary>
			public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
			{
				string headerTitle = optionsListHeader[groupPosition];
				View view = convertView;

				if (view == null)
				{
					LayoutInflater inflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
					view = inflater.Inflate(Resource.Layout.settings_list_header, null);
					((ExpandableListView)parent).ExpandGroup(groupPosition);

					if (optionsListHeader[groupPosition] == GetVersionString())
						view.SetOnClickListener(this);
				}

				TextView headerCell = view.FindViewById<TextView>(Resource.Id.settings_list_header_title);
				headerCell.Text = headerTitle;
				headerCell.ContentDescription = headerTitle;

				return view;
			}

			/// <summary>
			/// Every child is selectable, so ChildClick reaches MenuItem_Clicked for every row.
			/// </summary>
			public override bool IsChildSelectable(int groupPosition, int childPosition)
			{
				return true;
			}

			#region IOnClickListener

			/// <summary>
			/// Ignored once the hidden section is already shown. Taps 1 to 4 do nothing, tap 5
			/// shows the first message, taps 6 to 9 do nothing, and tap 10 shows the second
			/// message, toggles the flag, saves it, resets the count and rebuilds the list so the
			/// hidden header appears.
			/// </summary>
			public void OnClick(View v)
			{
				if (QContext.StateManager.CurrentAppState.DisplayAlternateAutoLoginSettings)
					return;

				numberOfHeaderTouches++;

				if (numberOfHeaderTouches == NUMBER_OF_TOUCHES_FOR_FIRST_MESSAGE)
				{
					QAlertService.Show(CoreResources.EnableSalesLoginFirstMessage, null, true, null);
				}
				else if (numberOfHeaderTouches == NUMBER_OF_TOUCHES_FOR_SECOND_MESSAGE)
				{
					QAlertService.Show(CoreResources.EnableSalesLoginSecondMessage, null, true, null);
					IQAppState appState = QContext.StateManager.CurrentAppState;
					appState.DisplayAlternateAutoLoginSettings = !appState.DisplayAlternateAutoLoginSettings;
					QContext.StateManager.SaveAppState(appState);
					numberOfHeaderTouches = 0;
					(context as QSettingsActivity).Update();
				}
			}

			#endregion

			/// <summary>
			/// Enables the download button to match the switch, logs out the current session,
			/// records the automatic login index (1 when checked, 0 when not) and starts an
			/// automatic login. It then queues an analytics event, saves the state and rebuilds the
			/// list.
			/// </summary>
			async void EnableSalesLoginSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
			{
				if (downloadAllDocumentsButton == null)
					return;

				downloadAllDocumentsButton.Enabled = e.IsChecked;

				if (!downloadAllDocumentsButton.Enabled)
					downloadAllDocumentsButton.Alpha = 0.25f;
				else
					downloadAllDocumentsButton.Alpha = 1;

				if (!(sender is Switch enableSalesSwitch))
					return;

				await accountManager.Logout(QLogoutOption.CurrentSession, true, false);

				IQAppState appState = QContext.StateManager.CurrentAppState;

				appState.AutomaticLoginIndex = enableSalesSwitch.Checked ? 1 : 0;
				appState.DisplayAlternateAutoLoginSettings = true;

				// Polls IsLoggingIn 20 times and waits 200 ms only on the passes where it is true,
				// so it waits at most about 4 seconds before trying the automatic login.
				for(int i = 0; i < 20; i++)
				{
                    if (accountManager.IsLoggingIn)
                        await Task.Delay(200);
				}

                await accountManager.AutomaticLogin();


                QContext.AnalyticsManager.Enqueue(new QClientAnalyticsEvent
				{
					ViewName = (context as QSettingsActivity).ViewName,
					Action = QAnalyticsEventAction.ActiveLogout.ToString()
				});

				QContext.StateManager.SaveAppState(appState);

				(context as QSettingsActivity).Update();
			}

			/// <summary>
			/// While all modules download, the button is hidden, the login switch is locked and the
			/// progress bar is shown. When the download finishes, the button returns labelled
			/// Complete and the switch is unlocked.
			/// </summary>
			private async void DownloadAllDocumentsButton_Click(object sender, EventArgs e)
			{
				if (!(sender is Button downloadAllButton))
					return;

				downloadAllButton.Enabled = false;
				downloadAllButton.Visibility = ViewStates.Gone;

				if (enableSalesLoginSwitch != null)
				{
					enableSalesLoginSwitch.Enabled = false;
					enableSalesLoginSwitch.Alpha = 0.25f;
				}

				if (downloadAllDocumentsProgressBar != null)
					downloadAllDocumentsProgressBar.Visibility = ViewStates.Visible;

				await QContext.LibraryManager.DownloadAllModulesAsync();

				downloadAllButton.Text = "Complete";
				downloadAllButton.Enabled = true;
				downloadAllButton.Visibility = ViewStates.Visible;

				if (enableSalesLoginSwitch != null)
				{
					enableSalesLoginSwitch.Enabled = true;
					enableSalesLoginSwitch.Alpha = 1;
				}

				if (downloadAllDocumentsProgressBar != null)
					downloadAllDocumentsProgressBar.Visibility = ViewStates.Gone;
			}

			private void LibraryManager_OnModuleDownloadProgressChanged(object sender, QLibraryDownloadProgressEventArgs e)
			{
				// Events with a zero maximum are skipped so the bar is never given a zero range;
				// for example, 3 of 12 sets Max to 12 and Progress to 3.
				if (e.MaximumValue != 0)
				{
					if (downloadAllDocumentsProgressBar != null)
					{
						downloadAllDocumentsProgressBar.Max = e.MaximumValue;
						downloadAllDocumentsProgressBar.Progress = e.CurrentValue;
					}
				}
			}

			#region PopupMenu.IOnMenuItemClickListener

			/// <summary>
			/// Disables the environment button before any change starts. Each of the three endpoint
			/// handlers removes itself when it fires, and the failure and success handlers enable
			/// the button again. Returns true to mark the click as handled.
			/// </summary>
			public bool OnMenuItemClick(IMenuItem item)
			{
				DisableChangeEnvironmentButton();

				IQHttpEndpointManager endpointManager = QContext.Container.Resolve<IQHttpEndpointManager>();
				endpointManager.EndpointHasChanged += EndpointManager_EndpointHasChanged;
				endpointManager.EndpointWillChange += EndpointManager_EndpointWillChange;
				endpointManager.EndpointChangeFailure += EndpointManager_EndpointChangeFailure;

				if (item.ItemId == Resource.Id.change_to_testing_id)
				{
					endpointManager.ChangeTo(QManageEndpointType.Testing);
				}
				else if (item.ItemId == Resource.Id.change_to_staging_id)
				{
					endpointManager.ChangeTo(QManageEndpointType.Staging);
				}
				else if (item.ItemId == Resource.Id.change_to_production_id)
				{
					endpointManager.ChangeTo(QManageEndpointType.Production);
				}
				else if (item.ItemId == Resource.Id.change_to_default_id)
				{
					endpointManager.ChangeTo(QManageEndpointType.Default);
				}
				else if (item.ItemId == Resource.Id.change_to_custom_id)
				{
                    AlertDialog.Builder alert;

                    //check the build version, set the alert theme id accordingly
                    if ((int)Build.VERSION.SdkInt >= 21)
                        alert = new AlertDialog.Builder(context, Resource.Style.Theme_AppCompat_Light_Dialog_Alert);
                    else
                        alert = new AlertDialog.Builder(context);

					alert.SetTitle("Set Custom Environment");

					alert.SetPositiveButton("OK", HandleChangeToCustomEnvironmentDismissed);
					alert.SetNegativeButton("Cancel", HandleChangeToCustomEnvironmentCancelled);

					TextInputLayout textInputLayout = new TextInputLayout(context);
					// View padding is given in pixels.
					textInputLayout.SetPadding(24, 0, 24, 0);

					EditText customEndpointEditText = new EditText(context);
					customEndpointEditText.InputType = InputTypes.ClassText;
                    customEndpointEditText.SetSingleLine(true);
                    customEndpointEditText.Hint = "URL";
                    customEndpointEditText.SetTextColor(Color.Black);
                  
                    textInputLayout.AddView(customEndpointEditText);

                    // The dialog opens with the stored custom address, or empty when none is
                    // stored.
                    string url = endpointManager.Endpoints[QManageEndpointType.Custom];
                    customEndpointEditText.Text = String.IsNullOrEmpty(url) ? string.Empty : url;

					// Kept so HandleChangeToCustomEnvironmentDismissed can read the entered
					// address after the dialog closes.
					this.changeEnvironmentEditText = customEndpointEditText;

					alert.SetView(textInputLayout);
					alert.Show();
				}

				return true;
			}

			/// <summary>
			/// Enabled and full opacity go together; 0.25 opacity is the disabled look used
			/// throughout this screen.
			/// </summary>
			void EnableChangeEnvironmentButton()
			{
				changeEnvironmentButton.Enabled = true;
				changeEnvironmentButton.Alpha = 1;
			}

			void DisableChangeEnvironmentButton()
			{
				changeEnvironmentButton.Enabled = false;
				changeEnvironmentButton.Alpha = 0.25f;
			}

			/// <summary>
			/// A failed change removes this handler and restores the button so another endpoint can
			/// be chosen.
			/// </summary>
			void EndpointManager_EndpointChangeFailure(object sender, EventArgs e)
			{
				QContext.Container.Resolve<IQHttpEndpointManager>().EndpointChangeFailure -= EndpointManager_EndpointChangeFailure;

				EnableChangeEnvironmentButton();
			}

			/// <summary>
			/// Only removes itself; nothing else happens before the change.
			/// </summary>
			void EndpointManager_EndpointWillChange(object sender, EventArgs e)
			{
				QContext.Container.Resolve<IQHttpEndpointManager>().EndpointWillChange -= EndpointManager_EndpointWillChange;
			}

			/// <summary>
			/// After a successful change, the button is restored and shows the new endpoint type,
			/// and the list is rebuilt. The document refresh is then run on the UI thread.
			/// </summary>
			void EndpointManager_EndpointHasChanged(object sender, EventArgs e)
			{
				QContext.Container.Resolve<IQHttpEndpointManager>().EndpointHasChanged -= EndpointManager_EndpointHasChanged;
				EnableChangeEnvironmentButton();
				changeEnvironmentButton.Text = QContext.Container.Resolve<IQHttpEndpointManager>().CurrentType.ToString();
				(context as QSettingsActivity).Update();

				(context as QSettingsActivity).RunOnUiThread(async () =>
				{
					await QContext.LibraryManager.UpdateDocumentsAsync();
				});
			}

			/// <summary>
			/// Cancelling the custom dialog changes nothing, so only the button is restored.
			/// </summary>
			void HandleChangeToCustomEnvironmentCancelled(object sender, DialogClickEventArgs e)
			{
				EnableChangeEnvironmentButton();
			}

			/// <summary>
			/// Passes the entered text as the new custom endpoint.
			/// </summary>
			void HandleChangeToCustomEnvironmentDismissed(object sender, DialogClickEventArgs e)
			{
				try
				{
					QContext.Container.Resolve<IQHttpEndpointManager>().ChangeToCustom(changeEnvironmentEditText.Text);
				}
				catch (ArgumentException ex)
				{
					// A malformed address is refused before anything changes: its reason is shown
					// and the button comes back, as after a failed change.
					QAlertService.Show(ex.Message, null, true);
					EnableChangeEnvironmentButton();
				}
			}

			#endregion
		}

		/// <summary>
		/// Set from the intent in OnCreate and read by ConfigureOptionListHeaders to decide which
		/// groups appear.
		/// </summary>
		public bool ShouldShowAbout { private get; set; }
		public bool ShouldShowAccount { private get; set; }

		/// <summary>
		/// This screen gives the base activity no root, scroll or progress view.
		/// </summary>
		public override View RootView
		{
			get { return null; }
		}

		public override ScrollView ScrollView
		{
			get { return null; }
		}

		public override ProgressBar ProgressBar
		{
			get { return null; }
		}

		public override string ViewName
		{
			get { return viewName; }
		}

		/// <summary>
		/// Order matters here. On phones the theme is set before the content view is inflated, and
		/// the snapshot and headers exist before the adapter reads them. The list view and the
		/// delete alert are created before AddEvents subscribes to them.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            if (!QContext.Device.IsTablet)
            {
                SetTheme(Resource.Style.Theme_FullScreenDialog);
            }


			SetContentView(Resource.Layout.settings_activity);

			accountManager = QContext.Container.Resolve<IQAccountManager>();

			ShouldShowAbout = Intent.GetBooleanExtra(SHOW_ABOUT_DETAILS_KEY, false);
			ShouldShowAccount = Intent.GetBooleanExtra(SHOW_ACCOUNT_DETAILS_KEY, false);

			optionsSnapshot = new QTopLevelSettingsOptionsList(ShouldShowAbout, ShouldShowAccount);

			ConfigureOptionListHeaders();

			Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.settings_toolbar_id);
			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			expandableListView = FindViewById<ExpandableListView>(Resource.Id.settings_activity_expandable_list_view);
			expandableListView.SetAdapter(new SettingsExpandableListAdapter(this, optionsListHeader));
			expandableListView.Clickable = true;

			notificationBar = QContext.Container.Resolve<IQNotificationBar>();

			deleteAccountWarning = new QAlert("Delete Account", "Are you sure you want to delete this account?");
			deleteAccountWarning.CancelButtonTitle = "Cancel";
			deleteAccountWarning.OKButtonTitle = "Delete Account";
			deleteAccountWarning.OKButtonIsDestructive = true;

			AddEvents();
		}

		/// <summary>
		/// The list is rebuilt each time the screen returns, for example after the login or profile
		/// screens close.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();

			Update();
		}

		/// <summary>
		/// Removes the handlers added by AddEvents.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			RemoveEvents();
		}

		/// <summary>
		/// Refreshes the snapshot first so the headers and the new adapter see current options; the
		/// new adapter is needed because the old one holds the old header list.
		/// </summary>
		public void Update()
		{
			optionsSnapshot.Update();
			ConfigureOptionListHeaders();
			expandableListView.SetAdapter(new SettingsExpandableListAdapter(this, optionsListHeader));
		}

		/// <summary>
		/// Headers are added in the order Account, version string, Hidden. For example, with only
		/// About requested and the hidden flag saved, the list is the version string followed by
		/// the Hidden description; Hidden never appears without About.
		/// </summary>
		void ConfigureOptionListHeaders()
		{
			optionsListHeader = new List<string>();

			if (ShouldShowAccount)
				optionsListHeader.Add(TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Account));
			
			if(ShouldShowAbout)
			{
				string versionString = GetVersionString();
				optionsListHeader.Add(versionString);
			}

			if (ShouldShowAbout && QContext.StateManager.CurrentAppState.DisplayAlternateAutoLoginSettings)
				optionsListHeader.Add(TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Hidden));
		}

		/// <summary>
		/// Used both as the version header's text and to recognise that group by string comparison,
		/// so both sides must build it the same way.
		/// </summary>
		static string GetVersionString()
		{
			Version version = Assembly.GetExecutingAssembly().GetName().Version;

			return string.Format("{0} Version {1}", CoreResources.AppName, version);
		}

		void AddEvents()
		{
			accountManager.OnUserLoggedOut += AccountManager_OnUserLoggedOut;
			expandableListView.ChildClick += MenuItem_Clicked;
            deleteAccountWarning.OnDismissed += DeleteAccountAlert_OnDismissed;
        }

		void RemoveEvents()
		{
			accountManager.OnUserLoggedOut -= AccountManager_OnUserLoggedOut;
			expandableListView.ChildClick -= MenuItem_Clicked;
            deleteAccountWarning.OnDismissed -= DeleteAccountAlert_OnDismissed;
        }

		/// <summary>
		/// Only a successful logout gets a notification. The message depends on whether other
		/// sessions or the current one were ended, and the list is rebuilt before the notification
		/// is shown.
		/// </summary>
		void AccountManager_OnUserLoggedOut(object sender, QUserLogoutEventArgs e)
		{
			if (e.Success)
			{
				AnalyticsManager.Enqueue(new QClientAnalyticsEvent
				{
                    ViewName = ViewName,
                    Action = QAnalyticsEventAction.ActiveLogout.ToString()
				});

                notificationBar.SetDuration(QNotificationDuration.Short);

                if (e.Type == QLogoutOption.AllOtherSessions)
                    notificationBar.SetMessage(CoreResources.LogoutOtherSessionsMessage);
                else
                    notificationBar.SetMessage(CoreResources.LogoutSuccessful);

                Update();

				notificationBar.Show();
			}
		}

        /// <summary>
        /// Matches the tapped row's title against known resource strings within its group and picks
        /// an analytics action and entity. Titles that match nothing, and rows of the hidden group,
        /// still queue an event with both set to None.
        /// </summary>
        async void MenuItem_Clicked(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            string menuItemTitle = optionsSnapshot.OptionsList[e.GroupPosition].OptionItems[e.ChildPosition].Title;
			QAnalyticsEventAction analyticsAction = QAnalyticsEventAction.None;
			QAnalyticsEventEntity analyticsEntity = QAnalyticsEventEntity.None;

			if (optionsListHeader[e.GroupPosition] == TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Account))
			{
                // The logout row's title is the prefix joined to the username; when there is no
                // token response, the username part is null and the title compared is the prefix
                // alone.
                if (menuItemTitle == (CoreResources.LogoutVerbose + accountManager?.TokenEndpointResponse?.Username))
                {
                    // Nothing happens unless a user is logged in.
                    if(accountManager.LoginStatus == QAccountLoginStatus.LoggedIn) {

                        analyticsAction = QAnalyticsEventAction.BackgroundLogout;
					    analyticsEntity = QAnalyticsEventEntity.BackgroundLogout;

					    await accountManager.Logout(QLogoutOption.CurrentSession, true, false);
                    }
				}
				else if (menuItemTitle == CoreResources.Registration)
				{
					analyticsAction = QAnalyticsEventAction.UserRegistrationAppear;
					analyticsEntity = QAnalyticsEventEntity.UserRegistrationActivity;

					Intent registerAccountIntent = new Intent(this, typeof(QRegisterAccountActivity));
					StartActivity(registerAccountIntent);
				}
				else if (menuItemTitle == CoreResources.Login)
				{
					analyticsAction = QAnalyticsEventAction.LoginAppear;
					analyticsEntity = QAnalyticsEventEntity.LoginActivity;

					Intent loginIntent = new Intent(this, typeof(QLoginActivity));
					StartActivity(loginIntent);
				}
				else if (menuItemTitle == CoreResources.ManageProfile)
				{
					analyticsAction = QAnalyticsEventAction.ActiveAccountProfile;
					analyticsEntity = QAnalyticsEventEntity.UserManageProfileActivity;

					Intent profileIntent = new Intent(this, typeof(QAccountDetailsActivity));
					StartActivity(profileIntent);
				}
				else if (menuItemTitle == CoreResources.ManageOptions)
				{
					analyticsAction = QAnalyticsEventAction.ActiveAccountOptions;
					analyticsEntity = QAnalyticsEventEntity.UserManageOptionsActivity;

					Intent manageOptionsIntent = new Intent(this, typeof(QAccountOptionsActivity));
					StartActivity(manageOptionsIntent);
				}
				else if (menuItemTitle == CoreResources.SettingsMoreLogoutOptions)
				{
					Intent logoutSettings = new Intent(this, typeof(QLogoutSettingsActivity));
					StartActivity(logoutSettings);
				}
                else if (menuItemTitle == "Delete Account")
				{
                    deleteAccountWarning.ShowOKCancel();
				}

				// Runs after every account row, so, for example, a completed logout is reflected
				// in the list.
				Update();
			}
			else if (optionsListHeader[e.GroupPosition] == GetVersionString())
			{
				// Matches any title that begins with the About text. The return skips both the web
				// modal and the analytics event at the end of the method.
				if (menuItemTitle.StartsWith(CoreResources.SettingsAbout, StringComparison.Ordinal))
				{
					analyticsAction = QAnalyticsEventAction.AboutAppear;
					analyticsEntity = QAnalyticsEventEntity.LinkedAboutActivity;

					Intent aboutQDEXIntent = new Intent(this, typeof(QAboutqdexActivity));
					StartActivity(aboutQDEXIntent);
					return;
				}
				else if (menuItemTitle == CoreResources.SettingsInstructorMaterials)
				{
					analyticsAction = QAnalyticsEventAction.ActiveSettingsDocuments;
					analyticsEntity = QAnalyticsEventEntity.LinkedRelatedForSettings;
				}
				else if (menuItemTitle == CoreResources.SettingsTechnicalSupport)
				{
					analyticsAction = QAnalyticsEventAction.ActiveSettingsSupport;
					analyticsEntity = QAnalyticsEventEntity.LinkedSettingsSupport;
				}
				else if (menuItemTitle == CoreResources.SettingsPrivacyPolicy)
				{
					analyticsAction = QAnalyticsEventAction.ActiveSettingsPrivacy;
					analyticsEntity = QAnalyticsEventEntity.LinkedSettingsPrivacy;
				}
				else if (menuItemTitle == CoreResources.SettingsAttributions)
				{
					analyticsAction = QAnalyticsEventAction.ActiveSettingsAttributions;
					analyticsEntity = QAnalyticsEventEntity.LinkedSettingsAttributions;
				}

				// Every other version-group row, matched or not, opens a web modal described by
				// the item's Destination.
				QTopLevelSettingsOptionItem optionItem = optionsSnapshot.OptionsList[e.GroupPosition].OptionItems[e.ChildPosition];

				Intent intent = new Intent(this, typeof(QModalActivity));
				intent.PutExtra(QModalActivity.INTENT_KEY_INT_MODAL_TYPE, QModalActivity.ModalType.WEB);
				intent.PutExtra(QModalActivity.INTENT_KEY_STRING_MODAL_DESCRIPTOR, optionItem.Destination.ToString());
				QAndroidContext.CurrentContext.StartActivity(intent);
			}

			// Reached on every path except About.
			AnalyticsManager.Enqueue(new QClientAnalyticsEvent
			{
				ViewName = ViewName,
				Action = analyticsAction.ToString(),
				Entity = analyticsEntity.ToString()
			});
		}

		/// <summary>
		/// Opens the confirmation screen whenever the delete alert is dismissed.
		/// </summary>
		void DeleteAccountAlert_OnDismissed(object sender, EventArgs e)
		{
            Intent intent = new Intent(this, typeof(QDeleteAccountConfirmationActivity));
            StartActivity(intent);
		}
	}
}
