/*
 * Lets the user pick one logout option from a list of radio rows and start the logout from a
 * toolbar action. The adapter records the single chosen position in a SparseBooleanArray, and each
 * view holder updates it on click and rebinds the old and new rows. The toolbar's LOGOUT text
 * starts dimmed and turns white once a row is picked. Tapping it with a selection passes that
 * option's type to the account manager's Logout and swaps an indeterminate progress bar into the
 * menu item while the call runs.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Play.Droid.Activities
{
    [Activity(Label = "Logout Options", Theme = "@style/Theme.Dialog", WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class QLogoutSettingsActivity : QNativeActivityBase
    {
        private const string viewName = "Logout";
        private RecyclerView logoutOptionsRecyclerView;
        private IMenuItem logoutMenuItem;
        private TextView menuItemTextView;
        /// <summary>
        /// Built in code rather than in the layout so it can be placed into the logout menu item as
        /// its action view.
        /// </summary>
        private ProgressBar progressBar;

        public override string ViewName { get { return viewName; } }

        /// <summary>
        /// Exposes the code-built progress bar to the base activity.
        /// </summary>
        public override ProgressBar ProgressBar => progressBar;

        public override View RootView => null;

        public override ScrollView ScrollView => null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!QContext.Device.IsTablet)
            {
                SetTheme(Resource.Style.Theme_FullScreenDialog);
            }

            this.SetContentView(Resource.Layout.logout_options_activity);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.settings_toolbar_id);

            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Visible from the start, because it is only on screen while it is the menu item's
            // action view.
            progressBar = new ProgressBar(this);
            progressBar.Indeterminate = true;
            progressBar.Visibility = ViewStates.Visible;

            // Skin a little
            progressBar.IndeterminateDrawable.SetColorFilter(Android.Graphics.Color.White, PorterDuff.Mode.Multiply);

            logoutOptionsRecyclerView = FindViewById<RecyclerView>(Resource.Id.logout_options_recycler_view);
            logoutOptionsRecyclerView.Clickable = true;

            logoutOptionsRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            logoutOptionsRecyclerView.SetAdapter(new LogoutListAdapter(this));
        }

        /// <summary>
        /// Uses a custom TextView as the action view, dimmed to light grey at half opacity until
        /// UpdateLogoutButton brightens it. GetItem(0) picks it up as the menu's first item.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Create the custom menu item text view
            this.menuItemTextView = new TextView(this);
            this.menuItemTextView.Text = "LOGOUT";
            this.menuItemTextView.TextSize = 14.0f;
            this.menuItemTextView.Typeface = Typeface.DefaultBold;
            this.menuItemTextView.SetTextColor(Color.LightGray);
            this.menuItemTextView.Alpha = 0.5f;
            this.menuItemTextView.SetPadding(5, 0, 5, 0);
            this.menuItemTextView.Click += this.MenuItemTextView_Click;

            menu
                .Add(0, 999, 1, string.Empty)
                .SetActionView(menuItemTextView)
                .SetShowAsAction(ShowAsAction.Always);

            this.logoutMenuItem = menu.GetItem(0);

            return true;
        }

        /// <summary>
        /// The spinner replaces the LOGOUT text before the base animation starts.
        /// </summary>
        protected override void StartLoadingAnimation()
        {
            this.logoutMenuItem.SetActionView(this.progressBar);
            base.StartLoadingAnimation();
        }

        /// <summary>
        /// Clears the item's action view after the base animation stops.
        /// </summary>
        protected override void StopLoadingAnimation()
        {
            base.StopLoadingAnimation();
            this.logoutMenuItem.SetActionView(null);
        }

        private async void MenuItemTextView_Click(object sender, System.EventArgs e)
        {
            var adapter = logoutOptionsRecyclerView.GetAdapter() as LogoutListAdapter;
            // Prevent processing if no item is selected.
            if (adapter.SelectedItems.Size() == 0)
            {
                return;
            }

            // KeyAt(0) is read after the size check, so an entry is always present.
            var selectedIndex = adapter.SelectedItems.KeyAt(0);

            // The stored key is the adapter position, so it indexes DataSource.Items directly;
            // selecting the third row gives key 2 and Items[2].Type.
            var logoutOption = adapter.DataSource.Items[selectedIndex].Type;

            StartLoadingAnimation();

            // The finally block stops the spinner whether Logout completes or throws.
            try
            {
                await QContext.AccountManager.Logout(logoutOption, false, false);
            }
            finally
            {
                StopLoadingAnimation();
            }
        }

        /// <summary>
        /// Called after every radio selection; nothing dims the button again.
        /// </summary>
        private void UpdateLogoutButton()
        {
            this.menuItemTextView.SetTextColor(Color.White);
            this.menuItemTextView.Alpha = 1.0f;
        }

        #region Nested Classes

        /// <summary>
        /// Binds logout options to radio rows and owns the selection state that the activity reads.
        /// </summary>
        class LogoutListAdapter : RecyclerView.Adapter
        {
            private readonly Activity context;

            /// <summary>
            /// Holds at most one entry, position to checked, because each click clears it before
            /// adding the new position.
            /// </summary>
            public SparseBooleanArray SelectedItems { get; private set; }

            public QLogoutOptionItemList DataSource { get; set; }

            public override int ItemCount => this.DataSource.Items.Count;

            public LogoutListAdapter(Activity context)
            {
                this.context = context;
                this.DataSource = new QLogoutOptionItemList();
                SelectedItems = new SparseBooleanArray();
            }


            public override long GetItemId(int position)
            {
                return position;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                (holder as LogoutListViewHolder).ConfigureView(this.DataSource.Items[position]);
            }

            /// <summary>
            /// Inflating with the parent but without attaching lets the row take layout params from
            /// the RecyclerView.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = (context.GetSystemService(Activity.LayoutInflaterService) as LayoutInflater)
                    .Inflate(Resource.Layout.settings_list_radio_cell, parent, false);

                // The holder receives the adapter and the activity so it can change the selection
                // and brighten the logout button.
                return new LogoutListViewHolder(view, this, context);
            }
        }

        /// <summary>
        /// One radio row. Click handlers are attached once per holder, and binding only updates the
        /// title and checked state.
        /// </summary>
        class LogoutListViewHolder : RecyclerView.ViewHolder
        {
            private readonly LogoutListAdapter adapter;
            private readonly View view;
            private readonly Activity context;
            private readonly TextView title;
            private readonly RadioButton radioButton;

            public LogoutListViewHolder(View view, LogoutListAdapter adapter, Activity context) : base(view)
            {
                this.adapter = adapter;
                this.view = view;
                this.title = view.FindViewById<TextView>(Resource.Id.settings_list_cell_title);
                this.radioButton = view.FindViewById<RadioButton>(Resource.Id.settings_list_cell_radio_button);
                this.context = context;

                AddEvents();
            }

            public void ConfigureView(QLogoutOptionItem model)
            {
                this.title.Text = model.Title;

                // Positions missing from the array read as false, so only the selected row shows
                // checked; with {2: true}, row 2 is checked and row 0 is not.
                radioButton.Checked = adapter.SelectedItems.Get(this.AdapterPosition);
            }

            private void AddEvents()
            {
                view.Click += View_Click;
                radioButton.Click += RadioButton_Click; ;
            }

            private void RemoveEvents()
            {
                view.Click -= View_Click;
                radioButton.Click -= RadioButton_Click; ;
            }

            /// <summary>
            /// Handlers are detached when the holder is disposed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                RemoveEvents();
                base.Dispose(disposing);
            }

            /// <summary>
            /// Forwarding the row click to the radio button lets a tap anywhere on the row select
            /// it.
            /// </summary>
            private void View_Click(object sender, EventArgs e)
            {
                radioButton.PerformClick();
            }

            /// <summary>
            /// The new selection replaces the old one. Both rows are rebound so the previously
            /// checked radio button clears. On the first selection, previousItem is the selected
            /// row itself.
            /// </summary>
            private void RadioButton_Click(object sender, EventArgs args)
            {
                var selectedItem = this.AdapterPosition;
                var previousItem = adapter.SelectedItems.Size() > 0 ? adapter.SelectedItems.KeyAt(0) : selectedItem;

                adapter.SelectedItems.Clear();
                // A click leaves a RadioButton checked, so this normally stores true for the new
                // position.
                adapter.SelectedItems.Put(selectedItem, radioButton.Checked);

                // For example, with row 1 previously selected and row 3 clicked, the array becomes
                // {3: true}; rebinding 3 checks it, and rebinding 1 reads false and clears it.
                this.adapter.NotifyItemChanged(selectedItem);
                this.adapter.NotifyItemChanged(previousItem);

                (this.context as QLogoutSettingsActivity).UpdateLogoutButton();
            }

        }


        #endregion Nested Classes
    }
}
