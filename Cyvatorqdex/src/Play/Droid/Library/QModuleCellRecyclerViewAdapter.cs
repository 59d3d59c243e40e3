/*
 * Shows a library group's learning modules as a horizontal list of cells and turns taps into
 * download, update, stop, delete and open actions. Assigning Group snapshots that group's modules
 * and rebinds the list. The group id alone decides which of three cell kinds every position gets:
 * a feedback prompt, an empty-library message or a regular module cell. Each holder resolves its
 * managers from QContext.Container and subscribes to long-lived manager or module events. It
 * detaches those events when it is disposed or, for module cells, when its module is replaced.
 * Taps record analytics events and then start tasks or activities through
 * QAndroidContext.CurrentContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Play.Droid.Activities;
using Unity;

namespace Cyvator.qdex.Play.Droid.Library
{
	/// <summary>
	/// Adapter for one row of modules; the cell layout is chosen per group, not per module.
	/// </summary>
	public class QModuleCellRecyclerViewAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Negative so these types never collide with the 0 that RecyclerView.Adapter returns by
		/// default for ordinary cells.
		/// </summary>
		private const int FeedbackModuleType = -1;
		private const int EmptyLibraryModuleType = -2;

		private QLibraryLearningModuleGroup group;
		/// <summary>
		/// Snapshot of the group's modules taken when Group is set; it stays null until then, so
		/// Group must be assigned before ItemCount or binding is queried.
		/// </summary>
		private List<QLearningModule> modules;
		private readonly QNotificationBar notificationBar;

		private IQLibraryManager libraryManager;
		private IQFeedbackManager feedbackManager;
		private IQEmptyLibraryManager emptyLibraryManager;

		public int RowIndex { get; set; }

		public QLibraryLearningModuleGroup Group
		{
			get => group;
			set
			{
				group = value;
				// ToList copies the sequence, so later changes in the library manager show only
				// after Group is assigned again.
				modules = libraryManager.GetModules(group).ToList();
				// Rebinds every visible cell, because the whole list may have changed.
				NotifyDataSetChanged();
			}
		}

		public QModuleCellRecyclerViewAdapter(QNotificationBar notificationBar) : base()
		{
			this.notificationBar = notificationBar;

			// Managers are resolved once per adapter and shared by all bindings.
			libraryManager = QContext.Container.Resolve<IQLibraryManager>();
			feedbackManager = QContext.Container.Resolve<IQFeedbackManager>();
			emptyLibraryManager = QContext.Container.Resolve<IQEmptyLibraryManager>();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var context = parent.Context;
			RecyclerView.ViewHolder viewHolder;

			// Inflation uses attachToRoot false because RecyclerView attaches the holder's view
			// itself.
			switch (viewType)
			{
				case EmptyLibraryModuleType:
					viewHolder = new EmptyLibraryItemViewHolder(LayoutInflater.From(context).Inflate(Resource.Layout.empty_library_module_cell, parent, false));
					break;

				case FeedbackModuleType:
					viewHolder = new FeedbackItemViewHolder(LayoutInflater.From(context).Inflate(Resource.Layout.feedback_module_cell, parent, false));
					break;

				default:
					// Only regular cells get the notification bar, which they use for opening and
					// cancel feedback.
					viewHolder = new ItemViewHolder(LayoutInflater.From(context).Inflate(Resource.Layout.module_cell, parent, false), notificationBar);
					break;
			}

			return viewHolder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// Recomputed from the group rather than stored on the holder, so it matches the type
			// chosen in OnCreateViewHolder.
			int viewType = GetItemViewType(position);

			switch (viewType)
			{
				case EmptyLibraryModuleType:
					// Both the holder and the module must be of the matching kind; if either check
					// fails, the recycled view keeps its old tag and description.
					if (holder is EmptyLibraryItemViewHolder item3ViewHolder && modules[position] is QEmptyLibraryModule emptyLibraryModule)
					{
						item3ViewHolder.ItemView.Tag = position;

						// For special cells the description is replaced only when the inflated
						// layout already carries one; regular cells always get it.
						if (item3ViewHolder.ItemView.ContentDescription != null)
						{
							item3ViewHolder.ItemView.ContentDescription = $"module_{emptyLibraryModule.ID}";
						}
					}
					break;

				case FeedbackModuleType:
					if (holder is FeedbackItemViewHolder item2ViewHolder && modules[position] is QFeedbackModule feedbackModule)
					{
						item2ViewHolder.ItemView.Tag = position;

						if (item2ViewHolder.ItemView.ContentDescription != null)
						{
							item2ViewHolder.ItemView.ContentDescription = $"module_{feedbackModule.ID}";
						}

						// Prompt visibility is recomputed on every bind from whether the user has
						// dismissed the feedback workflow.
						feedbackManager.IsPromptVisible = !feedbackManager.HasDismissedFeedbackWorkflow;
					}
					break;

				default:
					// The as-cast gives null for a non-ItemViewHolder, and the next assignments
					// would then throw, so the default type must only ever reach module cells.
					var itemViewHolder = holder as ItemViewHolder;
					var learningModule = modules[position];

					// The Module setter rewires event handlers and refreshes cover, title, opacity
					// and icon for the reused view.
					itemViewHolder.Module = learningModule;
					itemViewHolder.ItemView.Tag = position;
					itemViewHolder.ItemView.ContentDescription = $"module_{learningModule.ID}";
					// Re-applied on every bind, because recycled holders can come from an earlier
					// binding.
					itemViewHolder.SetModuleMenuVisibility();
					break;
			}
		}

		/// <summary>
		/// Throws if Group was never set, since modules is still null.
		/// </summary>
		public override int ItemCount => modules.Count;

		/// <summary>
		/// Every position in a group gets the same type; for example, when the group id matches the
		/// feedback GUID, all cells in that row become feedback cells.
		/// </summary>
		public override int GetItemViewType(int position)
		{
			switch (Group.Id.ToString())
			{
				case "f9b32459-925a-410e-a16e-b7b0c6a5da7e":
					return FeedbackModuleType;

				case "119384f3-c484-4c9a-8222-b02c4f477c34":
					return EmptyLibraryModuleType;

				default:
					// Ordinary groups fall through to the base value, 0, which selects the module
					// cell layout.
					return base.GetItemViewType(position);
			}
		}

		/// <summary>
		/// Cell that asks a feedback question with two answer buttons and fades itself out when the
		/// feedback manager asks it to.
		/// </summary>
		private class FeedbackItemViewHolder : RecyclerView.ViewHolder, IQAnalyticsView
		{
			/// <summary>
			/// In seconds; converted to 250 ms for the fade and the removal delays.
			/// </summary>
			private const float cellAnimationDuration = 0.25f;
			private const string viewName = "Library";

			private TextView questionText;
			private Button positiveButton;
			private Button negativeButton;

			/// <summary>
			/// Guards against subscribing twice if Configure runs more than once, which would
			/// double each click.
			/// </summary>
			private bool eventsHaveSubscribed;

			private readonly IQLibraryManager libraryManager;
			private readonly IQAnalyticsManager analyticsManager;
			private readonly IQFeedbackManager feedbackManager;

			public string ViewName => viewName;
			public QFeedbackModule Module { get; set; }

			public FeedbackItemViewHolder(View itemView) : base(itemView)
			{
				libraryManager = QContext.Container.Resolve<IQLibraryManager>();
				analyticsManager = QContext.Container.Resolve<IQAnalyticsManager>();
				feedbackManager = QContext.Container.Resolve<IQFeedbackManager>();

				questionText = itemView.FindViewById<TextView>(Resource.Id.feedback_module_question_text);
				positiveButton = itemView.FindViewById<Button>(Resource.Id.feedback_module_positive_button);
				negativeButton = itemView.FindViewById<Button>(Resource.Id.feedback_module_negative_button);

				// Within this class Configure runs only here, so the texts reflect the manager's
				// values at creation time.
				Configure();
			}

			public void Configure()
			{
				// Tuple order differs from the button order: Item1 is the question, Item3 labels
				// the positive button and Item2 the negative one.
				var feedbackCellStringValues = feedbackManager.FeedbackCellValues;

				questionText.Text = feedbackCellStringValues.Item1;
				positiveButton.Text = feedbackCellStringValues.Item3;
				negativeButton.Text = feedbackCellStringValues.Item2;

				if (!eventsHaveSubscribed)
				{
					eventsHaveSubscribed = true;
					AddEvents();
				}
			}

			private void AddEvents()
			{
				positiveButton.Click += PositiveButton_Click;
				negativeButton.Click += NegativeButton_Click;
				// The feedback manager outlives this holder, so this subscription must be undone
				// in Dispose or the holder stays reachable through it.
				feedbackManager.PromptShouldDismiss += FeedbackManager_PromptShouldDismiss;
			}

			private void RemoveEvents()
			{
				if (positiveButton != null)
				{
					positiveButton.Click -= PositiveButton_Click;
				}

				if (negativeButton != null)
				{
					negativeButton.Click -= NegativeButton_Click;
				}

				if (feedbackManager != null)
				{
					feedbackManager.PromptShouldDismiss -= FeedbackManager_PromptShouldDismiss;
				}
			}

			/// <summary>
			/// Hides the prompt, fades the cell over 0.25 s, waits for the fade, removes the
			/// feedback group, waits again, then refreshes the library locally; async void because
			/// it is an event handler.
			/// </summary>
			private async void FeedbackManager_PromptShouldDismiss(object sender, EventArgs e)
			{
				feedbackManager.IsPromptVisible = false;

				ItemView.Animate().Alpha(0.0f).SetDuration((long)(cellAnimationDuration * 1000)).Start();

				// Looks up the group by the same GUID that GetItemViewType maps to feedback cells;
				// if it is absent, only the fade happens.
				var feedbackGroup = libraryManager.Groups.Where(x => x.Id == Guid.Parse("f9b32459-925a-410e-a16e-b7b0c6a5da7e")).FirstOrDefault();

				if (feedbackGroup != null)
				{
					// Waits for the fade to finish so the group is not removed while the cell is
					// still visibly fading.
					await Task.Delay(TimeSpan.FromSeconds(cellAnimationDuration));

					libraryManager.RemoveLearningModuleGroup(feedbackGroup);

					await Task.Delay((int)(cellAnimationDuration * 1000));

					// Refreshes from local data only, after the removal has had 250 ms to settle.
					libraryManager.UpdateLearningModuleGroupWithoutRemote();
				}
			}

			private async void NegativeButton_Click(object sender, EventArgs e)
			{
				// Logged before advancing the workflow, so Value records the state the user was
				// answering.
				analyticsManager.Enqueue(new QClientAnalyticsEvent
				{
					ViewName = ViewName,
					Action = QAnalyticsEventAction.FEEDBACK_WORKFLOW.ToString(),
					Entity = QAnalyticsEventEntity.FEEDBACK_NEGATIVE_BUTTON.ToString(),
					Value = feedbackManager.CurrentWorkflowState.ToString()
				});

				feedbackManager.NegativeWorkflowNext();
				// Fetches from the remote only while the prompt is still meant to be shown after
				// the workflow step.
				if (feedbackManager.IsPromptVisible)
				{
					await libraryManager.UpdateFromRemoteAsync();
				}
			}

			private async void PositiveButton_Click(object sender, EventArgs e)
			{
				analyticsManager.Enqueue(new QClientAnalyticsEvent
				{
					ViewName = ViewName,
					Action = QAnalyticsEventAction.FEEDBACK_WORKFLOW.ToString(),
					Entity = QAnalyticsEventEntity.FEEDBACK_POSITIVE_BUTTON.ToString(),
					Value = feedbackManager.CurrentWorkflowState.ToString()
				});

				feedbackManager.PositiveWorkflowNext();
				if (feedbackManager.IsPromptVisible)
				{
					await libraryManager.UpdateFromRemoteAsync();
				}
			}

			/// <summary>
			/// Event handlers are removed only on managed disposal, before the Java peer is
			/// released by the base call.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					RemoveEvents();
				}

				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Cell showing the empty-library title and message and refreshing them whenever the
		/// manager reports a state change.
		/// </summary>
		private class EmptyLibraryItemViewHolder : RecyclerView.ViewHolder
		{
			private IQEmptyLibraryManager emptyLibraryManager;
			private TextView titleView;
			private TextView messageView;
			private bool eventsHaveSubscribed;

			public EmptyLibraryItemViewHolder(View itemView) : base(itemView)
			{
				emptyLibraryManager = QContext.Container.Resolve<IQEmptyLibraryManager>();
				titleView = itemView.FindViewById<TextView>(Resource.Id.empty_library_module_title_view);
				messageView = itemView.FindViewById<TextView>(Resource.Id.empty_library_module_message_view);

				Configure();
			}

			public void Configure()
			{
				// Text assignment is posted to the UI thread, so Configure can run from the
				// StateChanged handler whatever thread raised it.
				QAndroidContext.CurrentContext.RunOnUiThread(() =>
				{
					titleView.Text = emptyLibraryManager.Title;
					messageView.Text = emptyLibraryManager.Message;
				});

				// The flag keeps repeated Configure calls from the state handler from adding more
				// subscriptions.
				if (!eventsHaveSubscribed)
				{
					eventsHaveSubscribed = true;
					AddEvents();
				}
			}

			private void AddEvents()
			{
				emptyLibraryManager.StateChanged += EmptyLibraryManager_StateChanged;
			}

			private void RemoveEvents()
			{
				emptyLibraryManager.StateChanged -= EmptyLibraryManager_StateChanged;
			}

			/// <summary>
			/// Re-reads the title and message; the subscription guard keeps this from
			/// resubscribing.
			/// </summary>
			private void EmptyLibraryManager_StateChanged(object sender, EventArgs e)
			{
				Configure();
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					RemoveEvents();
				}

				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Regular module cell; it listens for clicks on itself, its state icon and its menu icon,
		/// and for popup menu selection and dismissal.
		/// </summary>
		private class ItemViewHolder :
			RecyclerView.ViewHolder,
			View.IOnClickListener,
			IJavaObject, IDisposable, PopupMenu.IOnMenuItemClickListener,
			PopupMenu.IOnDismissListener,
			IQAnalyticsView
		{
			private ImageView coverImageView;
			private TextView textView;
			private ImageView stateImageView;
			private ImageView menuImageView;
			/// <summary>
			/// Kept so a pending cover load can be cancelled before a recycled cell loads another
			/// module's image.
			/// </summary>
			private FFImageLoading.Work.IScheduledWork imageLoadingTask;

			private readonly QNotificationBar notificationBar;
			private readonly IQLibraryManager libraryManager;
			private readonly IQImageService imageService;
			private readonly IQTaskService taskService;
			private readonly IQAnalyticsManager analyticsManager;
			private readonly IQAccountManager accountManager;

			/// <summary>
			/// The module currently bound; its events are subscribed only while it is held here.
			/// </summary>
			private QLearningModule module;

			public QLearningModule Module
			{
				get => module;
				set
				{
					// Handlers come off the previous module first; otherwise its title or cover
					// changes would still rewrite this reused cell.
					RemoveModuleEventHandlers();

					if (imageLoadingTask != null)
					{
						imageLoadingTask.Cancel();
						imageLoadingTask = null;
					}

					module = value;

					if (module != null)
					{
						AddModuleEventHandlers();

						LoadCoverImage(module);
						textView.Text = module.Title;
						// Must run after module is assigned, because SetCellOpacity reads
						// Module.AccessLevel.
						SetCellOpacity(QContext.Device.IsNetworkAvailable, module.IsDownloaded, accountManager.LoginStatus, module.LibraryState);
						SetIconState(module.LibraryState);
					}
				}
			}

			/// <summary>
			/// Cancels any earlier load and starts a new one, keeping the new handle for later
			/// cancellation.
			/// </summary>
			private void LoadCoverImage(QLearningModule module)
			{
				if (module == null)
				{
					return;
				}

				if (imageLoadingTask != null)
				{
					imageLoadingTask.Cancel();
					imageLoadingTask = null;
				}

				var imageParameters = new QImageParameters
				{
					ReferenceId = module.ID.ToString(),
					UseErrorPlaceholder = true,
					RoundedCornerRadius = 10F * (float)QContext.Device.ScreenDensity,
					RoundTopLeftCorner = true,
					RoundTopRightCorner = true
				};

				// Empty or whitespace-only URLs are passed as null rather than as a blank string.
				imageLoadingTask = imageService.LoadIntoImageView(string.IsNullOrWhiteSpace(module.CoverImageUrl) ? null : module.CoverImageUrl, coverImageView, imageParameters);
			}

			public void SetCellOpacity(bool isNetworkAvailable, bool documentIsDownloaded, QAccountLoginStatus loginStatus, QLibraryState libraryState)
			{
				// Dims the cell when any of three holds: offline and not downloaded; not
				// downloaded, not logged in and not public; or a DemoUndownloadable module. For
				// example, a downloaded module offline stays at full opacity.
				if ((!isNetworkAvailable && !documentIsDownloaded) || (!documentIsDownloaded && loginStatus == QAccountLoginStatus.NotLoggedIn && Module.AccessLevel != QDocumentAccessLevel.Public) || libraryState == QLibraryState.DemoUndownloadable)
				{
					// Every part of the cell is set together so a recycled cell never keeps a
					// partial dim from an earlier module.
					coverImageView.Alpha = 0.25f;
					menuImageView.Alpha = 0.25f;
					stateImageView.Alpha = 0.25f;
					textView.Alpha = 0.25f;
				}
				else
				{
					coverImageView.Alpha = 1f;
					menuImageView.Alpha = 1f;
					stateImageView.Alpha = 1f;
					textView.Alpha = 1f;
				}
			}

			public string ViewName => viewName;
			private string viewName = "Library";

			/// <summary>
			/// The holder is its own click listener for three views; OnClick tells them apart by
			/// comparing the clicked view.
			/// </summary>
			public ItemViewHolder(View itemView, QNotificationBar notificationBar) : base(itemView)
			{
				coverImageView = itemView.FindViewById<ImageView>(Resource.Id.cover_image);
				textView = itemView.FindViewById<TextView>(Resource.Id.module_name);

				stateImageView = itemView.FindViewById<ImageView>(Resource.Id.module_state);
				stateImageView.SetOnClickListener(this);

				menuImageView = itemView.FindViewById<ImageView>(Resource.Id.module_menu);
				menuImageView.SetOnClickListener(this);
				// Runs before the services are resolved, which is safe because it only touches the
				// menu view.
				SetModuleMenuVisibility();

				this.notificationBar = notificationBar;
				ItemView.SetOnClickListener(this);

				libraryManager = QContext.Container.Resolve<IQLibraryManager>();
				imageService = QContext.Container.Resolve<IQImageService>();
				taskService = QContext.Container.Resolve<IQTaskService>();
				analyticsManager = QContext.Container.Resolve<IQAnalyticsManager>();
				accountManager = QContext.Container.Resolve<IQAccountManager>();
			}

			/// <summary>
			/// Called in ViewHolder's constructor and eventual OnBind calls to persist menu options correctly across multiple uses.
			/// </summary>
			public void SetModuleMenuVisibility()
			{
				menuImageView.Visibility = ViewStates.Gone;
			}

			private void AddModuleEventHandlers()
			{
				if (Module != null)
				{
					Module.OnLibraryStateChanged += Module_OnLibraryStateChanged;
					Module.OnCoverImageChanged += Module_OnCoverImageChanged;
					Module.OnTitleChanged += Module_OnTitleChanged;
				}
			}

			private void RemoveModuleEventHandlers()
			{
				if (Module != null)
				{
					Module.OnLibraryStateChanged -= Module_OnLibraryStateChanged;
					Module.OnCoverImageChanged -= Module_OnCoverImageChanged;
					Module.OnTitleChanged -= Module_OnTitleChanged;
				}
			}

			private void Module_OnLibraryStateChanged(object sender, QLibraryStateChangedEventArgs e)
			{
				var module = Module;

				// Events from a module other than the one bound now are ignored.
				if (module != null && module == e.Module)
				{
					SetIconState(module.LibraryState);
				}
			}

			private void Module_OnCoverImageChanged(object sender, string coverImageUrl)
			{
				// Invalidates the cached image for the new URL before reloading so the old cover
				// is not served again.
				imageService.InvalidateUrlAsync(coverImageUrl);
				LoadCoverImage(Module);
			}

			private void Module_OnTitleChanged(object sender, string newTitle)
			{
				// Posted to the UI thread, so title changes may be raised from any thread.
				QAndroidContext.CurrentContext.RunOnUiThread(() =>
				{
					textView.Text = newTitle;
				});
			}

			private void SetIconState(QLibraryState state)
			{
				// Hides the state icon; the same result follows for any state passed in.
				QAndroidContext.CurrentContext.RunOnUiThread(() =>
				{
					stateImageView.Visibility = ViewStates.Gone;
				});
			}

			public void OnClick(View v)
			{
				var module = Module;

				// A click that arrives while no module is bound does nothing.
				if (module == null)
				{
					return;
				}

				if (v == menuImageView)
				{
					// A new popup is built on each menu tap, and this holder handles its item
					// clicks and dismissal.
					var popupMenu = new PopupMenu(QAndroidContext.CurrentContext, v);
					popupMenu.Inflate(Resource.Menu.library_menu);
					popupMenu.SetOnMenuItemClickListener(this);
					popupMenu.SetOnDismissListener(this);

					var LibraryState = module.LibraryState;
					var menu = popupMenu.Menu;

					// Shows at most one state-specific item; Updateable reuses the delete item,
					// and other states add none.
					switch (LibraryState)
					{
						case QLibraryState.Downloaded:
							using (var deleteMenuItem = menu.FindItem(Resource.Id.library_delete_id))
							{
								deleteMenuItem.SetTitle(CoreResources.LibraryContextMenuActionDelete);
								deleteMenuItem.SetVisible(true);
							}
							break;

						case QLibraryState.Processing:
							using (var stopMenuItem = menu.FindItem(Resource.Id.library_stop_id))
							{
								stopMenuItem.SetTitle(CoreResources.LibraryContextMenuActionStop);
								stopMenuItem.SetVisible(true);
							}
							break;

						case QLibraryState.Updateable:
							using (var updateMenuItem = menu.FindItem(Resource.Id.library_delete_id))
							{
								updateMenuItem.SetTitle(CoreResources.LibraryContextMenuActionDelete);
								updateMenuItem.SetVisible(true);
							}
							break;
					}

					using (var moreInfoMenuItem = menu.FindItem(Resource.Id.library_more_info_id))
					{
						moreInfoMenuItem.SetTitle(CoreResources.LibraryContextMenuActionMoreInfo);
						// The more-info item is titled but kept hidden for every state.
						moreInfoMenuItem.SetVisible(false);
					}

					popupMenu.Show();
				}
				else if (v == stateImageView)
				{
					// Zero is the enum default; states the switch does not match leave both values
					// at zero and still enqueue an event with them.
					QAnalyticsEventAction analyticsAction = 0;
					QAnalyticsEventEntity analyticsEntity = 0;

					switch (module.LibraryState)
					{
						case QLibraryState.Downloadable:
							DownloadAndOpenModule(module);
							// Returns early because DownloadAndOpenModule logs its own analytics
							// event.
							return;

						case QLibraryState.Updateable:
							analyticsAction = QAnalyticsEventAction.READY_TO_UPDATE_BUTTON;
							analyticsEntity = QAnalyticsEventEntity.READY_TO_UPDATE_BUTTON;

							AddUpdateModuleTask(module);
							break;

						case QLibraryState.Processing:
							analyticsAction = QAnalyticsEventAction.DOWNLOADING_BUTTON;
							analyticsEntity = QAnalyticsEventEntity.DOWNLOADING_BUTTON;

							// Marked Stopping before the task is cancelled, so listeners see the
							// transition first.
							module.LibraryState = QLibraryState.Stopping;
							taskService.CancelTask(module.ID.ToString());
							notificationBar.Dismiss();
							break;

						case QLibraryState.Downloaded:
							analyticsAction = QAnalyticsEventAction.READY_BUTTON;
							analyticsEntity = QAnalyticsEventEntity.READY_BUTTON;

							StartModulePlayingActivity(module);
							break;
					}

					analyticsManager.Enqueue(new QClientAnalyticsEvent
					{
						ViewName = ViewName,
						Action = analyticsAction.ToString(),
						Entity = analyticsEntity.ToString(),
						ModuleId = module?.ID
					});
				}
				else
				{
					// A tap on the cell body picks its action from the library state: details,
					// download-and-open, or open; other states do nothing.
					switch (module.LibraryState)
					{
						case QLibraryState.DemoUndownloadable:
							StartModuleDetailsActivity(module, QAnalyticsEventEntity.MODULE_CELL);
							break;

						case QLibraryState.Downloadable:
							DownloadAndOpenModule(module);
							break;

						case QLibraryState.Processing:
						case QLibraryState.Stopping:
							StartModuleDetailsActivity(module, QAnalyticsEventEntity.MODULE_CELL);
							break;

						case QLibraryState.Downloaded:
						case QLibraryState.Updateable:
						case QLibraryState.DemoEmbedded:
							// Updateable modules record an extra update event before the shared
							// ready event.
							if (module.LibraryState == QLibraryState.Updateable)
							{
								analyticsManager.Enqueue(new QClientAnalyticsEvent
								{
									ViewName = ViewName,
									Action = QAnalyticsEventAction.READY_TO_UPDATE_BUTTON.ToString(),
									Entity = QAnalyticsEventEntity.MODULE_CELL.ToString(),
									ModuleId = module?.ID
								});
							}

							analyticsManager.Enqueue(new QClientAnalyticsEvent
							{
								ViewName = ViewName,
								Action = QAnalyticsEventAction.READY_BUTTON.ToString(),
								Entity = QAnalyticsEventEntity.MODULE_CELL.ToString(),
								ModuleId = module?.ID
							});

							StartModulePlayingActivity(module);
							break;
					}
				}
			}

			public bool OnMenuItemClick(IMenuItem item)
			{
				var module = Module;

				if (module == null)
				{
					return false;
				}

				QAnalyticsEventAction analyticsAction = 0;
				QAnalyticsEventEntity analyticsEntity = 0;

				// Library controls are disabled while the chosen action starts; stop, update and
				// delete re-enable them here, while open, download and more-info leave them
				// disabled in this method.
				var context = QAndroidContext.CurrentContext as QLibraryActivity;
				if (context != null)
				{
					context.EnableLibraryControls(false);
				}

				// Disabling the item blocks a second selection of the same item.
				item.SetEnabled(false);

				if (item.ItemId == Resource.Id.library_stop_id)
				{
					analyticsAction = QAnalyticsEventAction.DOWNLOADING_BUTTON;
					analyticsEntity = QAnalyticsEventEntity.DOWNLOADING_CONTEXT_MENU;

					module.LibraryState = QLibraryState.Stopping;
					taskService.CancelTask(module.ID.ToString());
					notificationBar.Dismiss();

					context?.EnableLibraryControls(true);
				}
				else if (item.ItemId == Resource.Id.library_open_id)
				{
					analyticsAction = QAnalyticsEventAction.READY_BUTTON;
					analyticsEntity = QAnalyticsEventEntity.READY_CONTEXT_MENU;

					StartModulePlayingActivity(module);
				}
				else if (item.ItemId == Resource.Id.library_update_id)
				{
					analyticsAction = QAnalyticsEventAction.READY_TO_UPDATE_BUTTON;
					analyticsEntity = QAnalyticsEventEntity.READY_TO_UPDATE_CONTEXT_MENU;

					AddUpdateModuleTask(module);

					context?.EnableLibraryControls(true);
				}
				else if (item.ItemId == Resource.Id.library_delete_id)
				{
					analyticsAction = QAnalyticsEventAction.DELETE_BUTTON;
					analyticsEntity = QAnalyticsEventEntity.DELETE_CONTEXT_MENU;

					libraryManager.DeleteDocumentAsync(module);

					context?.EnableLibraryControls(true);
				}
				else if (item.ItemId == Resource.Id.library_download_id)
				{
					DownloadAndOpenModule(module);
				}
				else if (item.ItemId == Resource.Id.library_more_info_id)
				{
					StartModuleDetailsActivity(module, QAnalyticsEventEntity.EXPIRED_CONTEXT_MENU);
				}

				// Download and more-info leave both values at zero, so this event carries zero
				// values for them.
				analyticsManager.Enqueue(new QClientAnalyticsEvent
				{
					ViewName = ViewName,
					Action = analyticsAction.ToString(),
					Entity = analyticsEntity.ToString(),
					ModuleId = module?.ID
				});

				// Returning true marks the menu click as handled.
				return true;
			}

			private void AddDownloadModuleTask(QLearningModule learningModule, QAnalyticsEventEntity entityName)
			{
				if (learningModule != null)
				{
					analyticsManager.Enqueue(new QClientAnalyticsEvent
					{
						ViewName = ViewName,
						Action = QAnalyticsEventAction.LAUNCH_NEW_ACTIVITY.ToString(),
						Entity = entityName.ToString(),
						ModuleId = learningModule?.ID
					});

					if (taskService.AddTask(learningModule.ID.ToString(),
						action: () =>
						{
							DownloadModule(learningModule);
						}, cancellationAction: null) == false)
					{
						learningModule.LibraryState = learningModule.GetCachedLibraryState();
					}
				}
			}

			private void AddUpdateModuleTask(QLearningModule learningModule)
			{
				if (learningModule != null)
				{
					// The task is keyed by module id; when AddTask returns false, the module's
					// state is restored from its cached value.
					if (taskService.AddTask(learningModule.ID.ToString(),
						action: () =>
						{
							UpdateModule(learningModule);
						}, cancellationAction: null) == false)
					{
						learningModule.LibraryState = learningModule.GetCachedLibraryState();
					}
				}
			}

			private void UpdateModule(QLearningModule learningModule)
			{
				try
				{
					// Blocks the task thread for at most 3,600,000 ms, one hour; Wait returns
					// false on timeout, and a failed download or update surfaces as an exception
					// that is logged.
					libraryManager.UpdateDocumentAsync(learningModule).Wait(3600000);
				}
				catch (Exception ex)
				{
					QLog.LogException(this, ex, QLogLevel.Error);
				}
			}

			private void DownloadModule(QLearningModule learningModule)
			{
				try
				{
					libraryManager.DownloadDocumentAsync(learningModule).Wait(3600000);
				}
				catch (Exception ex)
				{
					QLog.LogException(this, ex, QLogLevel.Error);
				}
			}

			private void StartModuleDetailsActivity(QLearningModule learningModule, QAnalyticsEventEntity entityName)
			{
				// Logged before the details activity starts, so a launch failure still leaves the
				// tap recorded.
				analyticsManager.Enqueue(new QClientAnalyticsEvent
				{
					ViewName = ViewName,
					Action = QAnalyticsEventAction.LAUNCH_NEW_ACTIVITY.ToString(),
					Entity = entityName.ToString(),
					ModuleId = learningModule?.ID
				});

				// QModuleDetailsActivity finds the module by the id under the "module_id" extra.
				var intent = new Intent(QAndroidContext.CurrentContext, typeof(QModuleDetailsActivity));
				intent.PutExtra("module_id", learningModule.ID.ToString());
				QAndroidContext.CurrentContext.StartActivity(intent);
			}

			private async Task StartModulePlayingActivity(QLearningModule learningModule, bool checkForUpdates = true)
			{
				if (learningModule == null)
				{
					return;
				}

				// Controls are disabled and a long-lived opening message is shown on the UI thread
				// before the reading activity starts.
				QAndroidContext.CurrentContext.RunOnUiThread(() =>
				{
					if (QAndroidContext.CurrentContext is QLibraryActivity context)
					{
						context.EnableLibraryControls(false);
					}

					notificationBar.SetDuration(QNotificationDuration.Long); //We want to keep it until the opening activity operations are completed.
					notificationBar.SetMessage(CoreResources.LibraryOpeningIndicatorMessage);
					notificationBar.Show();
				});

				var updateAvailable = (checkForUpdates && QContext.Device.IsNetworkAvailable && false);

				if (updateAvailable)
				{
					updateAvailable = await libraryManager.IsUpdateAvailable(learningModule);
				}

				if (updateAvailable)
				{
					QAndroidContext.CurrentContext.RunOnUiThread(() =>
					{
						notificationBar.Dismiss();
					});

					await libraryManager.UpdateDocumentAsync(learningModule)
						.ContinueWith(async (task) =>
						{
							if (task.Result == false)
							{
								QLog.Write(this, $"Failed to update module {learningModule.ID}", QLogLevel.Error);
							}

							await StartModulePlayingActivity(learningModule, false);

							return true;
						});
				}
				else
				{
					// The reading activity is started first, and the opening message is dismissed
					// afterwards on the UI thread.
					RunModulePlayingActivity(learningModule);
					QAndroidContext.CurrentContext.RunOnUiThread(() =>
					{
						notificationBar.Dismiss();
					});
				}
			}

			/// <summary>
			/// Logs the tap, disables library controls, waits for the download, then shows an alert
			/// on failure or logs and opens the module on success.
			/// </summary>
			private async Task DownloadAndOpenModule(QLearningModule learningModule)
			{
				if (learningModule != null)
				{
					analyticsManager.Enqueue(new QClientAnalyticsEvent
					{
						ViewName = ViewName,
						Action = QAnalyticsEventAction.LAUNCH_NEW_ACTIVITY.ToString(),
						Entity = QAnalyticsEventEntity.MODULE_CELL.ToString(),
						ModuleId = learningModule?.ID
					});

					if (QAndroidContext.CurrentContext is QLibraryActivity context)
					{
						context.EnableLibraryControls(false);
					}

					await libraryManager.DownloadDocumentAsync(learningModule)
						.ContinueWith((task) =>
						{
							// A false download result stops the flow here, so the module is not
							// opened.
							if (task.Result == false)
							{
								QLog.Write(this, $"Failed to download module {module.ID}", QLogLevel.Error);

								QAlertService.Show(CoreResources.CannotDownloadRepositoryDocumentAlertMessage, null, true, null);

								return false;
							}

							analyticsManager.Enqueue(new QClientAnalyticsEvent
							{
								ViewName = ViewName,
								Action = QAnalyticsEventAction.READY_BUTTON.ToString(),
								Entity = QAnalyticsEventEntity.MODULE_CELL.ToString(),
								ModuleId = learningModule?.ID
							});

							StartModulePlayingActivity(learningModule);

							return true;
						});
				}
			}

			private void RunModulePlayingActivity(QLearningModule learningModule)
			{
				Intent intent = new Intent(QAndroidContext.CurrentContext, typeof(QDocumentReadingActivity));
				// The reading activity gets the module as a serialized document record under the
				// DOCUMENT_RECORD key.
				intent.PutExtra("DOCUMENT_RECORD", QDocumentRecord.Serialize(learningModule));
				QAndroidContext.CurrentContext.StartActivity(intent);
			}

			/// <summary>
			/// Android also dismisses a popup after an item is chosen, so an abandon event is
			/// logged after OnMenuItemClick as well as on a plain dismissal.
			/// </summary>
			public void OnDismiss(PopupMenu menu)
			{
				analyticsManager.Enqueue(new QClientAnalyticsEvent
				{
					ModuleId = Module?.ID,
					ViewName = ViewName,
					Action = QAnalyticsEventAction.ABANDON.ToString(),
					Entity = QAnalyticsEventEntity.MENU.ToString()
				});
			}
		}
	}
}
