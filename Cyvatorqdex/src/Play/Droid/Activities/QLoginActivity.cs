using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Content;
using Android.Util;
using Cyvator.qdex.Core.Style;
using Android.Text;
using Android.Text.Method;
using Cyvator.qdex.Core.Library;
using Unity;
using Cyvator.qdex.Core.Account;
using Android.Support.Design.Widget;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid.Activities
{
    /// <summary>
    /// A scoped activity that renders the login view and adds event listeners on forgot password and login.
    /// It also adds behavior when the view should resize due to interaction from the devices navigation control such as the back button or keyboard
    /// being shown/hidden.
    /// </summary>
    [Activity(Label = "Log In",
              Theme = "@style/Theme.Dialog",
              WindowSoftInputMode = SoftInput.AdjustResize,
              ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class QLoginActivity : QNativeActivityBase
    {
        #region Constants
        /// <summary>
        /// Every analytics event raised by this screen and by the base class is tagged with this
        /// view name.
        /// </summary>
        private const string viewName = "Login";
        #endregion

        #region Private Members
        /// <summary>
        /// Resolved in OnCreate before AddEvents, which subscribes to it, so it must not be null by
        /// then.
        /// </summary>
        private IQAccountManager accountManager;
        private IQLibraryManager libraryManager;
        #endregion

        #region UI Children Components
        private TextView forgotPasswordTextView;
        private Button loginButtonView;
        private EditText emailEditTextView;
        private EditText passwordEditTextView;
        private ProgressBar progressBar;
        private ScrollView scrollView;
        private LinearLayout rootView;
        #endregion

        #region Public Properties
        public override View RootView => rootView;
        public override ScrollView ScrollView => scrollView;
        public override ProgressBar ProgressBar => progressBar;
        public override string ViewName => viewName;
        #endregion

        #region Lifecycle
        /// <summary>
        /// base.OnCreate runs first so the base class can apply its theme and resize the window on
        /// tablets before this layout is inflated.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // We do not want the container for this activity to fill the entire screen on larger device sizes. The logic
            // to conditionally change the theme is done here and not in QActivity because if this is done in QActivity's
            // theme it will need to be overridden in all subclasses which will lead to bugs when we forget in the future
            // to add it to the subclass
            if (!QContext.Device.IsTablet)
            {
                SetTheme(Resource.Style.Theme_FullScreenDialog);
            }

            // Sets this activity's view using the rendered layout "login_activity.xml"
            SetContentView(Resource.Layout.login_activity);

            // Resolve the account and library managers
            accountManager = QContext.Container.Resolve<IQAccountManager>();
            libraryManager = QContext.Container.Resolve<IQLibraryManager>();

            // Set the toolbar
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.settings_toolbar_id);
            // The toolbar must be set as the support action bar before SupportActionBar is read on
            // the next line, or that property is null.
            SetSupportActionBar(toolbar);

            // The Android component has the capability of adding a naturally occurring "back button" in the uppermost toolbar.
            // We enable the toolbar back button
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Hook up UI children components in XML with their backing objects
            forgotPasswordTextView = FindViewById<TextView>(Resource.Id.login_activity_forgot_password_text_view);
            // The link is tinted with the app theme colour so it matches the login button
            // background.
            forgotPasswordTextView.SetTextColor(QTheme.PrimaryColor.ToColor());
            scrollView = FindViewById<ScrollView>(Resource.Id.login_activity_scroll_view);
            rootView = FindViewById<LinearLayout>(Resource.Id.login_activity_root_view);
            loginButtonView = FindViewById<Button>(Resource.Id.login_activity_login_button);
            loginButtonView.SetTextColor(Android.Graphics.Color.White);
            loginButtonView.SetBackgroundColor(QTheme.PrimaryColor.ToColor());
            emailEditTextView = FindViewById<EditText>(Resource.Id.login_activity_email_edit_text_view);
            passwordEditTextView = FindViewById<EditText>(Resource.Id.login_activity_password_edit_text_view);
            // Setting the typeface keeps the password field in the default font rather than the
            // monospace one Android can use for password input.
            passwordEditTextView.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
            // Characters are masked in code, so masking does not depend on the input type set in
            // the layout.
            passwordEditTextView.TransformationMethod = new PasswordTransformationMethod();
            progressBar = FindViewById<ProgressBar>(Resource.Id.login_activity_progress_bar);
            // Subscriptions are made only after every view above has been found, because AddEvents
            // attaches to those fields and a missing view would throw here.
            AddEvents();

            // The username is only restored for an expired token with a non-empty stored username.
            // In every other case the field keeps whatever the layout provides.
            if (accountManager.LoginStatus == QAccountLoginStatus.ExpiredRefreshToken && !string.IsNullOrEmpty(accountManager.TokenEndpointResponse.Username))
            {
                // When the token is expired, the previous username is set in the email text view
                emailEditTextView.Text = accountManager.TokenEndpointResponse.Username;
            }
        }

        /// <summary>
        /// base.OnDestroy runs before RemoveEvents. Both the base class and this class detach their
        /// own handlers.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The account manager lives longer than this activity. Without unsubscribing, it would
            // keep calling into a destroyed activity and hold it in memory.
            RemoveEvents();
        }

        protected override void OnResume()
        {
            // We re-enable since the controls may have been disabled when the user had navigated forwards
            // (e.g. Forgot Password), then backwards
            loginButtonView.Enabled = true;
            forgotPasswordTextView.Enabled = true;
            base.OnResume();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds events to the activity.
        /// </summary>
        private void AddEvents()
        {
            // A successful login logs the analytics event and starts the document refresh. This
            // happens whichever path later finishes the activity.
            accountManager.OnUserLoggedIn += AccountManager_OnUserLoggedIn;
            forgotPasswordTextView.Click += ForgotPasswordTextView_Click;
            loginButtonView.Click += LoginButtonView_Click;
            passwordEditTextView.EditorAction += PasswordEditTextViewDoneButton_EditorAction;
        }

        /// <summary>
        /// Removes events from the activity that are not garbage collected on activity destroy.
        /// </summary>
        private void RemoveEvents()
        {
            accountManager.OnUserLoggedIn -= AccountManager_OnUserLoggedIn;
            forgotPasswordTextView.Click -= ForgotPasswordTextView_Click;
            loginButtonView.Click -= LoginButtonView_Click;
            passwordEditTextView.EditorAction -= PasswordEditTextViewDoneButton_EditorAction;
        }

        /// <summary>
        /// When the user has logged in successfully, record the login and start updating the documents.
        /// </summary>
        /// <param name="sender">Object that dispatched the message</param>
        /// <param name="e">Arguments of the dispatch</param>
        private void AccountManager_OnUserLoggedIn(object sender, QUserLoginEventArgs e)
        {
            // Check to see what login response was provided from the server
            if (!e.Success)
                return;

            // Analytics event
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ViewName = ViewName,
                Action = QAnalyticsEventAction.Login.ToString()
            });

            // Start the process of updating documents
            libraryManager.UpdateDocumentsAsync();
        }

        /// <summary>
        /// Redirect the user to the forgot password activity.
        /// </summary>
        /// <param name="sender">Object that dispatched the message</param>
        /// <param name="e">Arguments of the dispatch</param>
        private void ForgotPasswordTextView_Click(object sender, EventArgs e)
        {
            // Analytics event
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ViewName = ViewName,
                Action = QAnalyticsEventAction.ForgotPassword.ToString(),
                Entity = QAnalyticsEventEntity.ForgotPasswordAnchor.ToString()
            });

            // We disable since the we don't want to have duplicate entries in the navigation back-stack
            loginButtonView.Enabled = false;
            // Both controls are disabled so that a second quick tap cannot push another
            // forgot-password screen before the first one appears.
            forgotPasswordTextView.Enabled = false;

            // Now, show the forgot password activity
            var forgotPasswordActivity = new Intent(this, typeof(QForgotPasswordActivity));
            StartActivity(forgotPasswordActivity);
        }

        /// <summary>
        /// This method tries to authenticate the user with the email and password that the user had submitted. If the authentication was successful,
        /// then finish this activity.
        /// </summary>
        /// <param name="sender">Object that dispatched the message</param>
        /// <param name="e">Arguments of the dispatch</param>
        private async void LoginButtonView_Click(object sender, EventArgs e)
        {
            // Analytics event
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ViewName = ViewName,
                Action = QAnalyticsEventAction.Submit.ToString(),
                Entity = QAnalyticsEventEntity.LogInButton.ToString()
            });

            // Use the email and password that the user had entered, then send the login request
            var accessTokenRequestModel = new QAccessTokenRequestModel();
            // The text fields are passed as they are, with no trimming or empty check here.
            // Validation is left to the account manager.
            accessTokenRequestModel.UserName = emailEditTextView.Text;
            accessTokenRequestModel.Password = passwordEditTextView.Text;

            // We disable since we do not want the user to be able to submit the login request while we wait for the network
            // response. If the response is successful, this activity shouldn't matter anyway because it will be finished, but
            // in the event of a failure we want this button to be able to be tapped again
            loginButtonView.Enabled = false;
            // Dimming to a quarter opacity shows that the button is disabled while the request is
            // in flight.
            loginButtonView.Alpha = 0.25f;

            // We create the UI loading element here because the total request time can take some time and we want
            // the user to see a loading animation while the api request is complete
            StartLoadingAnimation();

            try
            {
                // If the login was successful and the user has agreed to the terms of service, then finish this activity
                await QContext.AccountManager.Login(accessTokenRequestModel);
                // The status and terms flag are read after the await, so they reflect the result
                // of this login attempt.
                if (accountManager.LoginStatus == QAccountLoginStatus.LoggedIn && accountManager.HasAgreedToGDPRTerms)
                {
                    AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
                    {
                        ViewName = ViewName,
                        Action = QAnalyticsEventAction.ButtonTapped.ToString(),
                        Entity = QAnalyticsEventEntity.TermsAndConditionsCheckbox.ToString()
                    });
                    // The return stops the terms-and-conditions branch below from also running.
                    Finish();
                    return;
                }

                // If the user is authenticated (with username and password), but does not agree to the terms of service, then we redirect them
                // to this view that asks the user to agree to the terms of service
                if (accountManager.LoginStatus == QAccountLoginStatus.LoggedIn && !accountManager.HasAgreedToGDPRTerms)
                {
                    var intent = new Intent(this, typeof(QTermsAndConditionsActivity));
                    // The terms activity is started before Finish, so the user lands on it instead
                    // of the screen behind the login.
                    StartActivity(intent);

                    // This exits the login activity and does not add the login activity on the back navigation stack
                    Finish();
                }
            }
            finally
            {
                // The finally block restores the button and hides the progress bar even if Login
                // throws. In an async void handler, the exception still goes on to the
                // synchronization context.
                StopLoadingAnimation();
                loginButtonView.Alpha = 1f;
                loginButtonView.Enabled = true;
            }
        }

        /// <summary>
        /// The keyboard Done key goes through PerformClick, so it gets the same analytics,
        /// disabling and loading behaviour as a tap.
        /// </summary>
        private void PasswordEditTextViewDoneButton_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                loginButtonView.PerformClick();
            }
        }

        #endregion
    }

    /// <summary>
    /// A scoped activity that renders customized views based on the device. Subclasses must implement "RootView",
    /// "ScrollView" which are the View and ScrollView that encompass the main view. If the operating system has
    /// an animation associated with it, the "ProgressBar" must be provided as well.
    /// </summary>
    public abstract class QNativeActivityBase : QActivity
    {
        #region Private Members
        // Listener will do the following when the onscreen keyboard is shown or hidden
        // a) Scroll to the view that the user is currently focused on
        // b) Fade or restore the image view, if any
        private LayoutListener layoutListener;
        #endregion

        #region Constants
        /// <summary>
        /// Worked example: a landscape tablet 1280 wide at density 2.0 gives 1280 * 2.0 * 0.5 =
        /// 1280 px.
        /// </summary>
        private const double MODAL_WINDOW_WIDTH_SCALE_FACTOR = 0.5;
        /// <summary>
        /// Worked example: a screen height of 800 at density 2.0 gives 800 * 2.0 * 0.8 = 1280 px
        /// for the window height.
        /// </summary>
        private const double MODAL_WINDOW_HEIGHT_SCALE_FACTOR = 0.8;
        #endregion

        #region Public Properties
        /// <summary>
        /// May be null. If it is, or if ScrollView is null, OnStart attaches no keyboard layout
        /// listener.
        /// </summary>
        public abstract View RootView { get; }
        public abstract ScrollView ScrollView { get; }
        /// <summary>
        /// Must be non-null wherever StartLoadingAnimation or StopLoadingAnimation are called.
        /// </summary>
        public abstract ProgressBar ProgressBar { get; }
        #endregion

        #region Lifecycle

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The listener is removed after base.OnDestroy, while RootView still refers to the
            // view it was added to.
            RemoveEvents();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // We do not want the container for this activity to fill the entire screen on larger device sizes. The logic
            // to conditionally change the theme is done here and not in QActivity because if we implement it here, this won't
            // have to be implemented in all the subclasses
            if (!QContext.Device.IsTablet)
            {
                // The theme is set before base.OnCreate, so it is in place before the window decor
                // is created.
                SetTheme(Resource.Style.Theme_Codex);
            }

            base.OnCreate(savedInstanceState);

            // Resize the activity window
            ResizeActivityWindow(Window, Resources);
        }

        public override void OnBackPressed()
        {
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ViewName = ViewName,
                Action = QAnalyticsEventAction.ButtonTapped.ToString(),
                Entity = QAnalyticsEventEntity.BackButton.ToString()
            });
            base.OnBackPressed();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Add the component level listeners if the view this activity is meant to handle
            // contains a ScrollView or RootView
            if (layoutListener == null && ScrollView != null && RootView != null)
            {
                // OnStart runs every time the activity returns to the foreground. The null check
                // makes sure the listener is created and attached only once.
                layoutListener = new LayoutListener();
                layoutListener.scrollView = ScrollView;
                layoutListener.rootView = RootView;
                // The listener is attached here rather than in OnCreate because subclasses only
                // assign RootView and ScrollView after calling base.OnCreate.
                AddEvents();
            }

            // Set the icon of the toolbar's back button
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_arrow_back_white_24dp);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the toolbar up arrow that subclasses turn on with SetDisplayHomeAsUpEnabled.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
                {
                    ViewName = ViewName,
                    Action = QAnalyticsEventAction.ButtonTapped.ToString(),
                    Entity = QAnalyticsEventEntity.ToolbarBackButton.ToString()
                });
                // Finish closes this activity directly instead of going through OnBackPressed, so
                // only the toolbar event is logged.
                this.Finish();
                return true;
            }

            // Returning false leaves any other menu items unhandled.
            return false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Analytics event when the user lifts the finger from the view
            if (e.Action == MotionEventActions.Up)
            {
                AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
                {
                    ViewName = ViewName,
                    Action = QAnalyticsEventAction.ButtonTapped.ToString(),
                    Entity = QAnalyticsEventEntity.TermsAndConditionsCheckbox.ToString()
                });
            }

            return base.OnTouchEvent(e);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Add events for this base class. Typically, we would have added this to "OnCreate" or "OnStart" but the reference for the "RootView"
        /// is still not assigned so we add the event here
        /// </summary>
        private void AddEvents()
        {
            // Add a layout event listener to the root view to capture when the keyboard is active
            // or inactive
            if (layoutListener != null)
            {
                // Without this, the screen does not scroll to the focused field or fade the image
                // when the keyboard opens.
                RootView.ViewTreeObserver.AddOnGlobalLayoutListener(layoutListener);
            }
        }

        /// <summary>
        /// Remove events from the activity that are not garbage collected on activity destroy.
        /// </summary>
        private void RemoveEvents()
        {
            // Remove the layout event listener
            if (layoutListener != null)
            {
                // This must be the same listener instance that was added, or the removal has no
                // effect.
                RootView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this.layoutListener);
            }
        }

        protected virtual void StartLoadingAnimation()
        {
            ProgressBar.Visibility = ViewStates.Visible;
        }

        protected virtual void StopLoadingAnimation()
        {
            ProgressBar.Visibility = ViewStates.Gone;
        }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Converts device pixels to pixels.
        /// </summary>
        /// <returns>The value converted to pixels</returns>
        /// <param name="context">Context</param>
        /// <param name="valueInDp">Value in device pixels</param>
        public static float ConvertDevicePixelsToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            // Worked example: 200 dp at density 2.0 gives 400 px.
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }

        /// <summary>
        /// Resizes the activity window to 50% of the screen width and 80% of the screen height.
        /// </summary>
        /// <param name="window">Window.</param>
        /// <param name="resources">Resources.</param>
        public static void ResizeActivityWindow(Window window, Android.Content.Res.Resources resources)
        {
            // On phones the window keeps the size its theme gives it.
            if (QContext.Device.IsTablet)
            {
                WindowManagerLayoutParams attributes = window.Attributes;

                if (QContext.Device.CurrentOrientation == QDeviceOrientation.Landscape)
                {
                    // ScreenSize is multiplied by density, so it is treated as being in
                    // density-independent units and the result is in pixels.
                    attributes.Width = (int)(QContext.Device.ScreenSize.Width * QContext.Device.ScreenDensity * MODAL_WINDOW_WIDTH_SCALE_FACTOR);
                }
                else
                {
                    attributes.Width = (int)(QContext.Device.ScreenSize.Height * QContext.Device.ScreenDensity * MODAL_WINDOW_WIDTH_SCALE_FACTOR);
                }

                attributes.Height = (int)(QContext.Device.ScreenSize.Height * QContext.Device.ScreenDensity * MODAL_WINDOW_HEIGHT_SCALE_FACTOR);
                window.Attributes = attributes;
            }
        }
        #endregion

        #region Nested Classes
        /// <summary>
        /// The class derives from Java.Lang.Object so it can be passed to the Android
        /// ViewTreeObserver as a native listener.
        /// </summary>
        private class LayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            #region Public Properties
            public View rootView { get; set; }
            public ScrollView scrollView { get; set; }
            /// <summary>
            /// Left null means there is no fading. Both branches below check for null before
            /// touching it.
            /// </summary>
            public ImageView imageView { get; set; }
            #endregion

            #region Public Methods
            public void OnGlobalLayout()
            {
                // Get the total height of the screen, and the height of the root view
                // The screen is larger than the root view (by about 200dp) when the keyboard is shown
                int heightDiff = rootView.RootView.Height - rootView.Height;
                float devicePixelsThreshold = QNativeActivityBase.ConvertDevicePixelsToPixels(rootView.Context, 200);

                // If the difference between the root view height and the screen height is large enough
                // then scroll the focused view into place
                if (heightDiff > devicePixelsThreshold)
                {
                    // Keyboard is shown
                    if (scrollView != null)
                    {
                        var currentView = scrollView.FindFocus();
                        if (currentView != null)
                        {
                            // Top is relative to the focused view's parent, and the horizontal
                            // scroll stays at 0.
                            scrollView.SmoothScrollTo(0, currentView.Top);
                        }
                    }

                    if (imageView != null)
                    {
                        this.imageView.Alpha = 0.25F;
                    }
                }
                else
                {
                    // Keyboard is hidden
                    if (imageView != null && imageView.Alpha != 1)
                    {
                        imageView.Alpha = 1;
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
