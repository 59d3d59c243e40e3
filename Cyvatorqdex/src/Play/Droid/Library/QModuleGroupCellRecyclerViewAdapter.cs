/*
 * Supplies a vertical list of group cells, each of which holds its own horizontal RecyclerView of
 * module cells driven by a QModuleCellRecyclerViewAdapter. Binding sets the cell's title and
 * height from the group, then passes the group and its row index to the inner adapter. When a cell
 * is recycled, the horizontal layout manager's scroll state is saved in a static dictionary keyed
 * by group id. That state is restored the next time any holder binds the same group.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Play.Core.Library;
using Unity;
using FFImageLoading.Transformations;
using Android.Support.V4.Content;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Android.Content;
using Android.App;
using Android.Graphics;

namespace Cyvator.qdex.Play.Droid.Library
{
    public class QModuleGroupCellRecyclerViewAdapter : RecyclerView.Adapter
    {
        readonly Context _context;
        readonly QNotificationBar notificationBar;

        /// <summary>
        /// The constructor copies the incoming list, and a null list becomes an empty one, so
        /// ItemCount starts at 0 instead of throwing.
        /// </summary>
        private IReadOnlyList<QLibraryLearningModuleGroup> groupData;
		/// <summary>
		/// Resolution from QContext.Container is deferred until the special group is first bound;
		/// later accesses reuse the same instance.
		/// </summary>
		private System.Lazy<IQFeedbackManager> feedbackManager;

        public QModuleGroupCellRecyclerViewAdapter(Context context, IReadOnlyList<QLibraryLearningModuleGroup> data, QNotificationBar notificationBar)
        {
            _context = context;

            this.groupData = data == null? new List<QLibraryLearningModuleGroup>() : new List<QLibraryLearningModuleGroup>(data);

            this.notificationBar = notificationBar;

			this.feedbackManager = new Lazy<IQFeedbackManager>(() => QContext.Container.Resolve<IQFeedbackManager>());
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Passing the parent with attachToRoot false lets the row get layout parameters from
            // the RecyclerView, which attaches the row itself.
            var itemView = LayoutInflater.From(_context).Inflate(Resource.Layout.group_cell, parent, false);

            return new SimpleViewHolder(itemView, this.notificationBar);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {            
            if (holder is SimpleViewHolder simpleHolder)
            {
                // Position indexes groupData directly, so it must be below ItemCount.
                var item = this.groupData[position];
				var params1 = simpleHolder.ItemView.LayoutParameters;

				// The Guid's string form is matched against literal ids. One id hides the title
				// and uses a fixed height; every other group shows its name and wraps its content.
				switch (item.Id.ToString())
                {
                    case "f9b32459-925a-410e-a16e-b7b0c6a5da7e":
                        simpleHolder.Title.Visibility = ViewStates.Gone;

						// The handler is declared as null first so that the lambda can refer to
						// itself and unsubscribe on its first call. The captured position is then
						// rebound through NotifyItemChanged.
						EventHandler feedbackManager_PromptShouldDismiss = null;
						feedbackManager_PromptShouldDismiss = (sender, args) =>
						{
							this.feedbackManager.Value.PromptShouldDismiss -= feedbackManager_PromptShouldDismiss;
                            Task.Run(async () =>
                            {
								await Task.Delay(TimeSpan.FromSeconds(1));
                            });
							this.NotifyItemChanged(position);
						};

						this.feedbackManager.Value.PromptShouldDismiss += feedbackManager_PromptShouldDismiss;

						// GetDimension returns pixels as a float, and the cast truncates it; for
						// example, 180.7 becomes 180.
						params1.Height = (int)_context.Resources.GetDimension(Resource.Dimension.special_module_cell_height);
                        break;
                    case "119384f3-c484-4c9a-8222-b02c4f477c34":
						simpleHolder.Title.Visibility = ViewStates.Visible;
						simpleHolder.Title.Text = item.Name;
						simpleHolder.ItemView.Visibility = ViewStates.Visible;
						params1.Height = ViewGroup.LayoutParams.WrapContent;
						break;
                    default:
						simpleHolder.Title.Visibility = ViewStates.Visible;
						simpleHolder.Title.Text = item.Name;
						simpleHolder.ItemView.Visibility = ViewStates.Visible;
						params1.Height = ViewGroup.LayoutParams.WrapContent;
						break;
				}
				// Assigning the parameters back makes the view apply the changed height.
				simpleHolder.ItemView.LayoutParameters = params1;

				// Group must be set before RestoreState, which reads Group.Id.
				simpleHolder.HorizontalAdapter.Group = item;
				simpleHolder.HorizontalAdapter.RowIndex = position;
				// For example, a group whose id is g gets the description "group_g" with the Guid
				// in its default string format.
				simpleHolder.HorizontalList.ContentDescription = string.Format("group_{0}",item.Id);
                simpleHolder.RestoreState();
            }
        }

		/// <summary>
		/// This runs before the holder is rebound, so Group still refers to the group whose scroll
		/// state is being saved.
		/// </summary>
		public override void OnViewRecycled(Java.Lang.Object holder)
		{
			base.OnViewRecycled(holder);

			if (holder is SimpleViewHolder simpleHolder)
			{
				simpleHolder.SaveState();
			}
		}

		public override int ItemCount => groupData.Count;

        public void UpdateData(IReadOnlyList<QLibraryLearningModuleGroup> learningModuleGroups)
        {
			groupData = learningModuleGroups;
            // Rebinds every visible row from the newly stored list.
            NotifyDataSetChanged();
        }

        class SimpleViewHolder : RecyclerView.ViewHolder
        {
			/// <summary>
			/// Static, so saved positions outlive individual holders and are shared by all adapters
			/// in the process.
			/// </summary>
			public static readonly Dictionary<Guid, Android.OS.IParcelable> GroupScrollPosition = new Dictionary<Guid, Android.OS.IParcelable>();
			private LinearLayoutManager layoutManager;

            public TextView Title { get; private set; }

            public QModuleCellRecyclerViewAdapter HorizontalAdapter { get; private set; }

            public RecyclerView HorizontalList { get; private set; }

            public SimpleViewHolder(View view, QNotificationBar notificationBar) : base(view)
            {
                var context = ItemView.Context;

                Title = view.FindViewById<TextView>(Resource.Id.group_name);

                HorizontalAdapter = new QModuleCellRecyclerViewAdapter(notificationBar);
                HorizontalList = ItemView.FindViewById<RecyclerView>(Resource.Id.horizontal_list);

                // Horizontal and not reversed, so items run left to right.
                layoutManager = new LinearLayoutManager(context, (int)Orientation.Horizontal, false);
				HorizontalList.SetLayoutManager(this.layoutManager);
				HorizontalList.SetAdapter(HorizontalAdapter);
				
            }

            internal void SaveState()
            {
                this.HorizontalList.ComputeHorizontalScrollOffset();
                Guid id = this.HorizontalAdapter.Group.Id;

				// Stores the layout manager's parcelable snapshot, replacing any earlier entry for
				// the same group.
				GroupScrollPosition[id] = this.layoutManager.OnSaveInstanceState();
            }

            internal void RestoreState()
            {
                Guid id = this.HorizontalAdapter.Group.Id;

                // A group with no saved entry gets no restore call.
                if (GroupScrollPosition.ContainsKey(id))
                    this.layoutManager.OnRestoreInstanceState(GroupScrollPosition[id]);
            }
        }
    }
}
