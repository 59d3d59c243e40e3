using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using Android.Content;
using Cyvator.qdex.Core.Style;
using Android.Support.Design.Widget;
using System;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid.Activities
{
    /// <summary>
    /// A scoped activity that renders the forgot password view and implements the logic to process a forgot password request via the backing service.
    /// </summary>
    [Activity(Label = "Reset Password",
              Theme = "@style/Theme.Dialog",
              WindowSoftInputMode = SoftInput.AdjustResize,
              ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class QForgotPasswordActivity : QNativeActivityBase
    {
        #region Constants
        /// <summary>
        /// This tags all analytics events raised from this screen.
        /// </summary>
        private const string viewName = "ResetPassword";
        #endregion

        #region UI Components
        private EditText emailEditTextView;
        private Button resetPasswordButton;
        private ProgressBar progressBar;
        private ScrollView scrollView;
        private LinearLayout rootView;
        private ImageView imageView;
        #endregion

        #region Public Properties
        public override View RootView => rootView;
        public override ScrollView ScrollView => scrollView;
        public override ProgressBar ProgressBar => progressBar;
        public override string ViewName => viewName;
        #endregion

        #region Lifecycle
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base class applies its theme and tablet window size before this layout is
            // inflated.
            base.OnCreate(savedInstanceState);

            // We do not want the container for this activity to fill the entire screen on larger device sizes. The logic
            // to conditionally change the theme is done here and not in QActivity because if this is done in QActivity's
            // theme it will need to be overridden in all subclasses which will lead to bugs when we forget in the future
            // to add it to the subclass
            if (!QContext.Device.IsTablet)
            {
                SetTheme(Resource.Style.Theme_FullScreenDialog);
            }

            // Set activity's view using the rendered layout "forgot_password_activity.xml"
            SetContentView(Resource.Layout.forgot_password_activity);

            // Set the toolbar
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.settings_toolbar_id);
            // The toolbar must be the support action bar before SupportActionBar is used below.
            SetSupportActionBar(toolbar);

            // The Android component has the capability of adding a naturally occurring "back button" in the uppermost toolbar.
            // We enable the toolbar back button
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            rootView = FindViewById<LinearLayout>(Resource.Id.forgot_password_activity_root_view);
            scrollView = FindViewById<ScrollView>(Resource.Id.forgot_password_activity_scroll_view);
            emailEditTextView = FindViewById<EditText>(Resource.Id.forgot_password_activity_email_edit_text_view);
            // This fixed, non-localised description identifies the field for accessibility and UI
            // automation.
            emailEditTextView.ContentDescription = "EmailAddressField";
            resetPasswordButton = FindViewById<Button>(Resource.Id.forgot_password_activity_reset_password_button);
            resetPasswordButton.SetTextColor(Android.Graphics.Color.White);
            resetPasswordButton.SetBackgroundColor(QTheme.PrimaryColor.ToColor());
            // This fixed, non-localised description identifies the button for accessibility and UI
            // automation.
            resetPasswordButton.ContentDescription = "ForgotPasswordButton";
            progressBar = FindViewById<ProgressBar>(Resource.Id.forgot_password_activity_progress_bar);

            // Handlers are attached only after both views have been found, because AddEvents
            // dereferences them.
            AddEvents();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Both handlers are detached so the views do not keep references to this destroyed
            // activity.
            this.RemoveEvents();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sends the user's email to the backing service wich will dispatch a reset password request. On success,
        /// we navigate back to the page that rendered the login form.
        /// </summary>
        private async void ResetPasswordButton_Click(object sender, EventArgs e)
        {
            // Analytics event
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ViewName = ViewName,
                Action = QAnalyticsEventAction.ButtonDialogConfirmTapped.ToString(),
                Entity = QAnalyticsEventEntity.ResetPasswordButton.ToString()
            });


            var resetPasswordRequestModel = new QForgotPasswordRequestModel();
            // The e-mail text is sent as it is, with no trimming or empty check here.
            resetPasswordRequestModel.Email = emailEditTextView.Text;

            // We disable since we do not want the user to be able to submit the request while we wait for the network
            // response. This button has the ability to be tapped again just in case the response is a failure
            resetPasswordButton.Enabled = false;
            // The quarter opacity signals that the button is disabled while the request runs.
            resetPasswordButton.Alpha = 0.25f;

            // We create the UI loading element here because the total request time can take some time and we want
            // the user to see a loading animation while the api request is complete
            this.StartLoadingAnimation();

            try
            {
                // Only the success callback closes the screen. On failure the user stays here and
                // can resubmit.
                await QContext.AccountManager.ResetPassword(resetPasswordRequestModel, ResetPassword_Success);
            }
            finally
            {
                // The finally block re-enables the button even if ResetPassword throws, so the
                // user can try again.
                StopLoadingAnimation();
                resetPasswordButton.Alpha = 1f;
                resetPasswordButton.Enabled = true;
            }
        }

        /// <summary>
        /// Adds events to the activity.
        /// </summary>
        private void AddEvents()
        {
            resetPasswordButton.Click += ResetPasswordButton_Click;
            emailEditTextView.EditorAction += EmailEditTextView_EditorAction;
        }

        /// <summary>
        /// Removes events from the activity that are not garbage collected on activity destroy.
        /// </summary>
        private void RemoveEvents()
        {
            resetPasswordButton.Click -= ResetPasswordButton_Click;
            emailEditTextView.EditorAction -= EmailEditTextView_EditorAction;
        }

        /// <summary>
        /// If the user taps the "done" option of the keyboard in the email text field, then the reset password
        /// button is tapped.
        /// </summary>
        /// <param name="sender">Object that dispatched the message</param>
        /// <param name="e">Arguments of the dispatch</param>
        private void EmailEditTextView_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                // The Done key reuses the button's click path, so the analytics and the disabling
                // still apply.
                resetPasswordButton.PerformClick();
            }
        }

        /// <summary>
        /// Handle what happens when the email is successfully submitted. We call finish and this will navigate us back to the login form
        /// </summary>
        /// <param name="sender">Object that dispatched the message</param>
        /// <param name="e">Arguments of the dispatch</param>
        private void ResetPassword_Success(object sender, EventArgs e)
        {
            // Analytics event
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent()
            {
                ViewName = ViewName,
                Action = QAnalyticsEventAction.ButtonTapped.ToString(),
                Entity = QAnalyticsEventEntity.TermsAndConditionsCheckbox.ToString()
            });
            // Finishing returns to the login screen, whose OnResume re-enables its controls.
            Finish();
        }
        #endregion
    }
}
