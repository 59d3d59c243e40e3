/*
 * Hosts a two-tab dialog where the user edits their first and last name or changes their password,
 * then saves the selected tab through the account manager. A nested pager adapter creates one
 * fragment per tab and keeps the attached ones in a map by position. The activity reads that map
 * both to build the save request and to ask whether either tab has unsaved edits. The done item
 * starts the save and finishes the activity on success; Home and unhandled touches raise a
 * confirm-abandon alert while edits exist. Each step is enqueued as an analytics event under the
 * view name.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Resolution;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Cyvator.qdex.Play.Droid.Activities
{
    [Activity(Label = "Account Details", Theme = "@style/Theme.Dialog",
       ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class QAccountDetailsActivity : QNativeActivityBase, IMenuItemOnMenuItemClickListener, TabLayout.IOnTabSelectedListener
    {   
        /// <summary>
        /// Sent as the ViewName of every analytics event this activity enqueues, and returned by
        /// the ViewName override.
        /// </summary>
        const string viewName = "Account";

        ViewPager viewPager;
        TabLayout tabLayout;
        ProgressBar progressBar;

        /// <summary>
        /// Same object as viewPager.Adapter; it holds the map of attached fragments that IsModified
        /// and the save path read by position.
        /// </summary>
        AccountDetailsPagerAdapter accountAdapter;

        /// <summary>
        /// True when either tab has edits, and also when the entry at position 0 or 1 is not the
        /// expected fragment type, so an unknown state counts as modified and raises the abandon
        /// prompt instead of closing silently.
        /// </summary>
        bool IsModified
        {
            get
            {
                var updateNameFragment = accountAdapter.GetFragment(0) as AccountDetailsUpdateNamePageFragment;
                var changePasswordFragment = accountAdapter.GetFragment(1) as AccountDetailsChangePasswordPageFragment;

                return updateNameFragment == null || changePasswordFragment == null || updateNameFragment.IsModified || changePasswordFragment.IsModified;
            }
        }

        /// <summary>
        /// Created in OnCreate rather than taken from the layout; it is shown only as the done
        /// item's action view while a save runs.
        /// </summary>
        public override ProgressBar ProgressBar
        {
            get
            {
                return progressBar;
            }
        }

        public override View RootView
        {
            get
            {
                return null;
            }
        }

        public override ScrollView ScrollView
        {
            get
            {
                return null;
            }
        }

        public override string ViewName
        {
            get
            {
                return viewName;
            }
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The theme must be set before SetContentView so the inflated layout uses it; phones
            // get the full-screen dialog theme, and tablets keep the dialog theme from the
            // attribute.
            if (QContext.Device.IsTablet == false)
            {
                SetTheme(Resource.Style.Theme_FullScreenDialog);
            }

            SetContentView(Resource.Layout.account_details_activity);

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.settings_toolbar_id);
            { 
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            this.tabLayout = FindViewById<TabLayout>(Resource.Id.account_details_activity_sliding_tabs);
            this.viewPager = FindViewById<ViewPager>(Resource.Id.account_details_activity_view_pager);

            // The adapter gets the support fragment manager, which owns the page fragments and
            // restores them when the activity is recreated.
            this.accountAdapter = new AccountDetailsPagerAdapter(this, this.SupportFragmentManager);
            viewPager.Adapter = accountAdapter; 


            // SetupWithViewPager rebuilds the tabs from the adapter, so the custom tab views below
            // must be applied after it or they would be replaced.
            tabLayout.SetupWithViewPager(viewPager);

            this.progressBar = new ProgressBar(this);
            {
                progressBar.Indeterminate = true;
                progressBar.Visibility = ViewStates.Visible;
                progressBar.IndeterminateDrawable.SetColorFilter(Color.White, PorterDuff.Mode.Multiply);
            }

            // TabCount matches the adapter's Count of two, so each tab gets the inflated title
            // view for its own position.
            for (int i = 0; i < tabLayout.TabCount; i++)
            {
                tabLayout.GetTabAt(i).SetCustomView(accountAdapter.GetTabView(i));

            }

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The done item gets this activity as its click listener, so its taps go to
            // OnMenuItemClick and not to OnOptionsItemSelected.
            MenuInflater.Inflate(Resource.Menu.account_details_menu, menu);
            menu.FindItem(Resource.Id.account_details_menu_done).SetOnMenuItemClickListener(this);
            return true;
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_close_white_24dp);
            tabLayout.SetOnTabSelectedListener(this);
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            // Putting the spinner in as the item's action view hides the done icon while the
            // request runs; the finally block puts the icon back.
            item.SetActionView(progressBar);
            StartLoadingAnimation();

            // The tab is read before the async work, so the save targets the tab selected at the
            // moment of the tap. Position 0 sends the name update, and any other position sends
            // the password change.
            var position = tabLayout.SelectedTabPosition;

            var adapter = viewPager.Adapter as AccountDetailsPagerAdapter;

            // The save is awaited on the UI thread, so the spinner shows while the request runs.
            RunOnUiThread(async () =>
            {
                try
                {
                    // Both branches hand UpdateAccountDetails_OnSuccess to the account manager, so
                    // a reported success closes the activity through FinishActivity.
                    if (position == 0)
                    {

                        AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
                        {
                            ViewName = viewName,
                            Action = QAnalyticsEventAction.Save.ToString(),
                            Entity = QAnalyticsEventEntity.Account.ToString(),
                        });



                        var fragment = adapter.GetFragment(position) as AccountDetailsUpdateNamePageFragment;

                        await QContext.AccountManager.UpdateAccountDetails(fragment.GetUpdateAccountDetails(), UpdateAccountDetails_OnSuccess);
                    }
                    else
                    {

                        AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
                        {
                            ViewName = viewName,
                            Action = QAnalyticsEventAction.Change.ToString(),
                            Entity = QAnalyticsEventEntity.Account.ToString(),
                        });

                        var fragment = adapter.GetFragment(position) as AccountDetailsChangePasswordPageFragment;

                        await QContext.AccountManager.ChangePassword(fragment.GetChangePasswordDetails(), UpdateAccountDetails_OnSuccess);
                    }
                }
                catch (Exception e)
                {
                    // A failure is only logged, at Information level; the activity stays open with
                    // the user's input intact so they can retry.
                    QLog.LogException(this, e, QLogLevel.Information);
                }
                finally
                {
                    // Runs after success and failure alike, so the done icon comes back even when
                    // the request throws.
                    StopLoadingAnimation();
                    item.SetActionView(null);
                }
            });


            // Returns as soon as the work is posted; the save completes later on the UI thread.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Returning true for Home stops further handling, even when the abandon alert is shown
            // instead of the activity closing.
            if(item.ItemId == Android.Resource.Id.Home)
            {
                if(IsModified == true)
                {
                    QAlert alert = new QAlert(CoreResources.ProfileConfirmAbandonChangesTitle, CoreResources.ProfileConfirmAbandonChangesMessage);
                    alert.OnDismissed += Alert_OnDismissed;
                    alert.ShowOKCancel();
                }
                else
                {
                    // With no edits, Home goes to the base handling, without the Close analytics
                    // event that FinishActivity enqueues.
                    base.OnOptionsItemSelected(item);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finishes whenever the alert raises OnDismissed; the handler reads nothing from the
        /// sender or the arguments.
        /// </summary>
        void Alert_OnDismissed(object sender, EventArgs e)
        {
            FinishActivity();
        }

        /// <summary>
        /// Passed to the account manager as the completion callback for both the name update and
        /// the password change.
        /// </summary>
        void UpdateAccountDetails_OnSuccess(object sender, EventArgs e)
        {
            FinishActivity();
        }
       
        /// <summary>
        /// Only a finger-down with pending edits raises the alert, and returning false leaves that
        /// event unhandled. Every other case, including any touch with no edits, goes to the base
        /// handling.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if(e.Action == MotionEventActions.Down && IsModified == true)
            {
                QAlert alert = new QAlert(CoreResources.ProfileConfirmAbandonChangesTitle, CoreResources.ProfileConfirmAbandonChangesMessage);
                alert.OnDismissed += Alert_OnDismissed;
                alert.ShowOKCancel();

                return false;
            }
            
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Shared close path for a successful save and for the abandon alert. It enqueues a Close
        /// event with the Profile entity and then finishes.
        /// </summary>
        void FinishActivity()
        {
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ViewName = viewName,
                Action = QAnalyticsEventAction.Close.ToString(),
                Entity = QAnalyticsEventEntity.Profile.ToString()
            });

            Finish();
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {

        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {

        }

        /// <summary>
        /// Registered in OnStart. The analytics value names the page, and every position other than
        /// 0 is reported as Password. Setting CurrentItem moves the pager to the chosen tab.
        /// </summary>
        public void OnTabSelected(TabLayout.Tab tab)
        {
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ViewName = viewName,
                Action = QAnalyticsEventAction.SelectTab.ToString(),
                Entity = QAnalyticsEventEntity.Tab.ToString(),
                Value = tab.Position == 0 ? "Name" : "Password"
            });

            viewPager.CurrentItem = tab.Position;
        }


        /// <summary>
        /// Serves two fixed pages taken from tabTitles; fragments maps each position to the
        /// fragment currently attached for that page.
        /// </summary>
        class AccountDetailsPagerAdapter : FragmentPagerAdapter
        {
            Context context;

            /// <summary>
            /// Its length gives Count, and each title is shown in the tab view with the same index.
            /// </summary>
            readonly string[] tabTitles = new string[] { CoreResources.ProfileUpdateNameTitle, CoreResources.ProfileChangePasswordTitle };

            Dictionary<int, Fragment> fragments;

            /// <summary>
            /// Constructor the runtime uses to wrap an existing Java object; it leaves context
            /// unset but still creates the fragment map.
            /// </summary>
            public AccountDetailsPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
            {
                ConfigureAdapter();
            }

            public AccountDetailsPagerAdapter(Context context, FragmentManager fragmentManager) : base(fragmentManager)
            {
                this.context = context;
                ConfigureAdapter();
            }


            public override int Count
            {
                get
                {
                    return tabTitles.Length;
                }
            }

            /// <summary>
            /// Position 0 builds the name page, and any other position builds the password page.
            /// The base InstantiateItem calls this only when the fragment manager has no fragment
            /// for the page, and Add throws if the position is already in the map.
            /// </summary>
            public override Fragment GetItem(int position)
            {
                Fragment fragment;

                if (position == 0)
                {
                    fragment = new AccountDetailsUpdateNamePageFragment();

                }
                else
                {
                    fragment = new AccountDetailsChangePasswordPageFragment();
                }

                this.fragments.Add(position, fragment);

                return fragment;
            }

            /// <summary>
            /// Keeps the page's fragment, including one that the fragment manager restored after the
            /// activity was recreated, which it attaches without calling GetItem.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var fragment = base.InstantiateItem(container, position);
                this.fragments[position] = (Fragment)fragment;
                return fragment;
            }

            /// <summary>
            /// Dropping the entry keeps the map limited to attached pages; InstantiateItem puts it
            /// back when the page returns.
            /// </summary>
            public override void DestroyItem(View container, int position, Java.Lang.Object objectValue)
            {
                base.DestroyItem(container, position, objectValue);

                this.fragments.Remove(position);
            }

            /// <summary>
            /// Both constructors call this, so the map exists before any page is created.
            /// </summary>
            void ConfigureAdapter()
            {
                fragments = new Dictionary<int, Fragment>();
            }

            public View GetTabView(int position)
            {
                // Inflated with a null parent because SetCustomView attaches it to the tab. The
                // title is also set as the content description for accessibility services.
                var tabView = (TextView)LayoutInflater.From(context).Inflate(Resource.Layout.account_details_activity_tab, null);
                {
                    tabView.Text = tabTitles[position];
                    tabView.ContentDescription = tabTitles[position];
                }

                return tabView;
            }

            /// <summary>
            /// Reads the map directly, so a position with no entry makes the Dictionary indexer
            /// throw KeyNotFoundException.
            /// </summary>
            public Fragment GetFragment(int position)
            {
                return fragments[position];
            }
        }

        /// <summary>
        /// Shows a read-only email and editable first and last names. IsModified turns true at the
        /// first text change after the stored values are loaded.
        /// </summary>
        class AccountDetailsUpdateNamePageFragment : Android.Support.V4.App.Fragment
        {
            public bool IsModified { get; private set; }

            EditText firstNameEditTextView, lastNameEditTextView;
            TextView emailTextView;

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var view = inflater.Inflate(Resource.Layout.account_details_update_name_page_fragment, container, false);

                var emailLabelText = view.FindViewById<TextView>(Resource.Id.account_details_update_name_email_label);
                var firstNameLabelText = view.FindViewById<TextView>(Resource.Id.account_details_update_name_first_name_label);
                var lastNameLabelText = view.FindViewById<TextView>(Resource.Id.account_details_update_name_last_name_label);

                emailLabelText.Text = CoreResources.Email;
                firstNameLabelText.Text = CoreResources.FirstName;
                lastNameLabelText.Text = CoreResources.LastName;

                emailTextView = view.FindViewById<TextView>(Resource.Id.account_details_update_name_email_text_view);
                firstNameEditTextView = view.FindViewById<EditText>(Resource.Id.account_details_update_name_first_name_edit_text_view);
                lastNameEditTextView = view.FindViewById<EditText>(Resource.Id.account_details_update_name_last_name_edit_text_view);

                firstNameEditTextView.Hint = CoreResources.FirstName;
                lastNameEditTextView.Hint = CoreResources.LastName;

                return view;
            }

            public override void OnDestroyView()
            {
                RemoveEvents();
                base.OnDestroyView();
            }

            /// <summary>
            /// Attached only from OnStart, after the stored names are written, because setting Text
            /// raises AfterTextChanged and would otherwise mark the page modified on load.
            /// </summary>
            void AddEvents()
            {
                firstNameEditTextView.AfterTextChanged += EditTextView_AfterTextChanged;
                lastNameEditTextView.AfterTextChanged += EditTextView_AfterTextChanged;
            }

            void RemoveEvents()
            {
                firstNameEditTextView.AfterTextChanged -= EditTextView_AfterTextChanged;
                lastNameEditTextView.AfterTextChanged -= EditTextView_AfterTextChanged;

            }

            public override async void OnStart()
            {
                base.OnStart();

                var account = await QContext.AccountManager.GetAccountDetails();

                // A start after the user has edited the names, such as a return from another app,
                // keeps the edits rather than the stored values.
                if (account != null && IsModified == false)
                {
                    emailTextView.Text = account.Email;
                    firstNameEditTextView.Text = account.FirstName;
                    lastNameEditTextView.Text = account.LastName;
                    // Runs on every start with an account and no edits, so a stop and start
                    // without the view being destroyed attaches the handler a second time; it only
                    // sets a flag, so the result is the same.
                    AddEvents();
                }


            }

            /// <summary>
            /// Only the two names are sent, and the email stays display-only. Text is read at save
            /// time, so the request carries whatever the fields hold at that moment.
            /// </summary>
            public QUpdateAccountDetailsRequest GetUpdateAccountDetails()
            {
                var updateAccountDetails = new QUpdateAccountDetailsRequest()
                {
                    FirstName = this.firstNameEditTextView.Text,
                    LastName = this.lastNameEditTextView.Text
                };

                return updateAccountDetails;
            }

            void EditTextView_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
            {
                IsModified = true;
            }
        }

        /// <summary>
        /// Collects the current, new and confirmation passwords in masked fields; only edits to the
        /// new and confirmation fields set IsModified.
        /// </summary>
        class AccountDetailsChangePasswordPageFragment : Android.Support.V4.App.Fragment
        {
            public bool IsModified { get; private set; }

            EditText currentPasswordEditTextView, newPasswordEditTextView, confirmPasswordEditTextView;

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var view = inflater.Inflate(Resource.Layout.account_details_change_password_page_fragment, container, false);

                var currentPasswordLabelText = view.FindViewById<TextView>(Resource.Id.account_details_change_password_current_password_label);
                var newPasswordLabelText = view.FindViewById<TextView>(Resource.Id.account_details_change_password_new_password_label);
                var confirmPasswordLabelText = view.FindViewById<TextView>(Resource.Id.account_details_change_password_confirm_password_label);

                currentPasswordLabelText.Text = CoreResources.CurrentPassword;
                newPasswordLabelText.Text = CoreResources.NewPassword;
                confirmPasswordLabelText.Text = CoreResources.ConfirmationPassword;

                currentPasswordEditTextView = view.FindViewById<EditText>(Resource.Id.account_details_change_password_current_password_edit_text_view);
                {
                    currentPasswordEditTextView.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                    // Each field gets its own PasswordTransformationMethod, so typed characters
                    // show masked.
                    currentPasswordEditTextView.TransformationMethod = new PasswordTransformationMethod();
                    currentPasswordEditTextView.Hint = CoreResources.CurrentPassword;
                }
    

                newPasswordEditTextView = view.FindViewById<EditText>(Resource.Id.account_details_change_password_new_password_edit_text_view);
                {
                    newPasswordEditTextView.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                    newPasswordEditTextView.TransformationMethod = new PasswordTransformationMethod();
                    newPasswordEditTextView.Hint = CoreResources.NewPassword;
                }

                confirmPasswordEditTextView = view.FindViewById<EditText>(Resource.Id.account_details_change_password_confirm_new_password_edit_text_view);
                {
                    confirmPasswordEditTextView.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                    confirmPasswordEditTextView.TransformationMethod = new PasswordTransformationMethod();
                    confirmPasswordEditTextView.Hint = CoreResources.ConfirmationPassword;
                }

                // Handlers can be attached at creation here because the fields start empty, with
                // no stored values to load first.
                this.AddEvents();

                return view;
            }

            public override void OnDestroyView()
            {
                RemoveEvents();
                base.OnDestroyView();
            }

            /// <summary>
            /// The current-password field is left out, so typing only there does not make the
            /// activity prompt before closing.
            /// </summary>
            void AddEvents()
            {
                newPasswordEditTextView.AfterTextChanged += EditTextView_AfterTextChanged;
                confirmPasswordEditTextView.AfterTextChanged += EditTextView_AfterTextChanged;

            }

            void RemoveEvents()
            {
                newPasswordEditTextView.AfterTextChanged -= EditTextView_AfterTextChanged;
                confirmPasswordEditTextView.AfterTextChanged -= EditTextView_AfterTextChanged;

            }

            void EditTextView_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
            {
                IsModified = true;
            }

            /// <summary>
            /// All three values go into the request as typed; nothing here compares the new
            /// password with its confirmation.
            /// </summary>
            public QChangePasswordRequest GetChangePasswordDetails()
            {
                var changePassword = new QChangePasswordRequest()
                {
                    CurrentPassword = currentPasswordEditTextView.Text,
                    NewPassword = newPasswordEditTextView.Text,
                    ConfirmationPassword = confirmPasswordEditTextView.Text
                };

                return changePassword;
            }
        }
    }
}
