/*
 * An Android registration screen that collects email, password, confirmation, first and last name
 * and consent checkboxes, and sends them as one request to the account manager. OnCreate binds the
 * views, hides the country selector, sets the initial button state and only then attaches
 * handlers; OnDestroy detaches the same handlers. The register button is enabled only while the
 * terms, privacy and age boxes are all checked, and changes to those boxes recompute that. A click
 * logs analytics, builds the request, locks the button and shows loading while awaiting
 * registration, and closes the activity only on a true result.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Text.Method;
using Android.Webkit;
using Java.Lang;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Play.Core;
using Cyvator.qdex.Core.Style;
using Com.Tortevio.CountryPickerLib.Listeners;
using Com.Tortevio.CountryPickerLib;
using Android.Support.V7.App;

namespace Cyvator.qdex.Play.Droid.Activities
{
    /// <summary>
    /// Listing ScreenSize and KeyboardHidden means the activity is not recreated on rotation or
    /// keyboard changes, so typed text and fields survive; AdjustResize shrinks the window when the
    /// soft keyboard opens so the scroll view can still reach the lower fields.
    /// </summary>
    [Activity(Label = "Register Account", Theme = "@style/Theme.Dialog", ConfigurationChanges = (ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden), WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
    public class QRegisterAccountActivity : QNativeActivityBase, IOnCountryPickerListener
    {
        /// <summary>
        /// Returned by ViewName and stamped on every analytics event this screen enqueues.
        /// </summary>
        private const string viewName = "Register";

        private EditText emailEditTextView;
        private EditText passwordEditTextView;
        private EditText confirmPasswordEditTextView;
        private EditText firstNameEditTextView;
        private EditText lastNameEditTextView;
        private Button registerAccountButton;
        private ProgressBar progressBar;
        private ScrollView scrollView;
        private LinearLayout rootView;
        private ImageView imageView;
        private CheckBox termsAndConditionsCheckBox, privacyPolicyCheckBox, ageCheckBox, marketingOptInCheckBox;
        /// <summary>
        /// These format strings produce HTML that OnCreate parses with Html.FromHtml, turning the
        /// embedded URLs into clickable link spans inside the checkbox labels.
        /// </summary>
        private readonly string termsAndConditionsLink = string.Format(PlayCoreResources.TermsAndConditionsLink, CoreResources.EULALink);
        private readonly string privacyPolicyLink = string.Format(PlayCoreResources.PrivacyPolicyLink, CoreResources.PrivacyPolicyUrl);
        private readonly string ageVerificationText = PlayCoreResources.AgeVerificationText;
        private readonly string marketingOptInText = PlayCoreResources.MarketingOptInText;
        private readonly string dismissTermsAlertTitle = PlayCoreResources.TermsAndConditionsDismissAlertTitle;
        private readonly string dismissTermsAlertContent = PlayCoreResources.TermsAndConditionsAlertContent;

        private Button selectCountryButton;
        private CountryPicker countryPicker;
        /// <summary>
        /// Stays null until OnSelectCountry runs; while null, the click handler sends an empty
        /// string as the country.
        /// </summary>
        private Country selectedCountry;

        /// <summary>
        /// These overrides hand the bound views to the base class; they return null until OnCreate
        /// assigns them.
        /// </summary>
        public override ProgressBar ProgressBar => progressBar;

        public override Android.Views.View RootView => rootView;

        public override ScrollView ScrollView => scrollView;

        public override string ViewName => viewName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Setting details for non-tablet version.
            if (!QContext.Device.IsTablet) SetTheme(Resource.Style.Theme_FullScreenDialog);

            SetContentView(Resource.Layout.register_account_activity);

            // Title configuration.
            Title = CoreResources.RegisterAccountTitle;
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.settings_toolbar_id);
            // SetSupportActionBar must come first, otherwise SupportActionBar is null on the next
            // line.
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            scrollView = FindViewById<ScrollView>(Resource.Id.register_account_activity_scroll_view);
            rootView = FindViewById<LinearLayout>(Resource.Id.register_account_activity_root_view);

            // Email TextView, 100% accessibility by setting labels.
            emailEditTextView = FindViewById<EditText>(Resource.Id.register_account_activity_email_edit_text_view);
            emailEditTextView.ContentDescription = "EmailAddress";

            // Password TextView, 100% accessibility by setting labels and obscures the input.
            passwordEditTextView = FindViewById<EditText>(Resource.Id.register_account_activity_password_edit_text_view);
            // The typeface is reset to the default so the masked field renders in the same font as
            // the other inputs; the transformation method then replaces each character with a dot.
            passwordEditTextView.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Normal);
            passwordEditTextView.TransformationMethod = new PasswordTransformationMethod();
            passwordEditTextView.ContentDescription = "Password";

            // Confirm Password TextView, 100% accessibility by setting labels and obscures the input.
            confirmPasswordEditTextView = FindViewById<EditText>(Resource.Id.register_account_activity_confirm_password_edit_text_view);
            confirmPasswordEditTextView.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Normal);
            confirmPasswordEditTextView.TransformationMethod = new PasswordTransformationMethod();
            confirmPasswordEditTextView.ContentDescription = "ConfirmPassword";

            // First Name TextView, 100% accessibility by setting labels.
            firstNameEditTextView = FindViewById<EditText>(Resource.Id.register_account_activity_first_name_edit_text_view);
            firstNameEditTextView.ContentDescription = "FirstName";

            // Last Name TextView, 100% accessibility by setting labels.
            lastNameEditTextView = FindViewById<EditText>(Resource.Id.register_account_activity_last_name_edit_text_view);
            lastNameEditTextView.ContentDescription = "LastName";

            // Register button, 100% accessibility by setting labels.
            registerAccountButton = FindViewById<Button>(Resource.Id.register_account_activity_register_button);
            registerAccountButton.SetTextColor(Android.Graphics.Color.White);
            registerAccountButton.SetBackgroundColor(QTheme.PrimaryColor.ToColor());
            registerAccountButton.ContentDescription = "RegisterButton";

            progressBar = FindViewById<ProgressBar>(Resource.Id.register_account_activity_progress_bar);

            // Terms agreement check box.
            termsAndConditionsCheckBox = FindViewById<CheckBox>(Resource.Id.register_terms_agree_checkbox);
            // Boxes are cleared before AddEvents runs, so no CheckedChange handler fires during
            // setup.
            termsAndConditionsCheckBox.Checked = false;
            // LinkMovementMethod lets taps on the link spans inside the label open the link
            // instead of only toggling the box.
            termsAndConditionsCheckBox.MovementMethod = LinkMovementMethod.Instance;
            termsAndConditionsCheckBox.ContentDescription = "TermsAndConditionsSwitch";

            // Privacy Policy agreement check box.
            privacyPolicyCheckBox = FindViewById<CheckBox>(Resource.Id.register_terms_privacy_policy_checkbox);
            privacyPolicyCheckBox.Checked = false;
            privacyPolicyCheckBox.MovementMethod = LinkMovementMethod.Instance;
            privacyPolicyCheckBox.ContentDescription = "PrivacyPolicySwitch";

            // Age confirmation check box.
            ageCheckBox = FindViewById<CheckBox>(Resource.Id.register_terms_age_checkbox);
            ageCheckBox.Checked = false;
            ageCheckBox.Text = ageVerificationText;
            ageCheckBox.ContentDescription = "AgeSwitch";

            // Marketing opt in switch.
            marketingOptInCheckBox = FindViewById<CheckBox>(Resource.Id.register_terms_marketing_opt_in_checkbox);
            marketingOptInCheckBox.Checked = false;
            marketingOptInCheckBox.ContentDescription = "MarketingSwitch";
            marketingOptInCheckBox.Text = marketingOptInText;

            // Handle deprecation of FromHtml for API levels 24 and above.
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                // Install legal text for EULA agree check box.
                termsAndConditionsCheckBox.SetText(Html.FromHtml(termsAndConditionsLink, FromHtmlOptions.ModeLegacy), TextView.BufferType.Spannable);

                // Install legal text for privacy policy agree check box.
                privacyPolicyCheckBox.SetText(Html.FromHtml(privacyPolicyLink, FromHtmlOptions.ModeLegacy), TextView.BufferType.Spannable);
            }
            else
            {
                // The one-argument FromHtml overload is deprecated from API 24, so it is used only
                // on older devices; ModeLegacy above keeps the same parsing on newer ones.
                termsAndConditionsCheckBox.SetText(Html.FromHtml(termsAndConditionsLink), TextView.BufferType.Spannable);

                // Install legal text for privacy policy agree check box.
                privacyPolicyCheckBox.SetText(Html.FromHtml(privacyPolicyLink), TextView.BufferType.Spannable);
            }

            selectCountryButton = FindViewById<Button>(Resource.Id.register_account_activity_country_selector);
            // Gone removes the selector from layout entirely rather than leaving empty space.
            selectCountryButton.Visibility = Android.Views.ViewStates.Gone;
            // Unchecked boxes raise no events at startup, so the state is set explicitly here;
            // with all three unchecked the button starts disabled at 0.25 alpha.
            UpdateRegisterButtonState();
            AddEvents();
        }

        /// <summary>
        /// RemoveEvents detaches exactly the handlers AddEvents attached, so any handler added
        /// there needs a matching removal here.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            RemoveEvents();
        }

        /// <summary>
        /// The marketing box is not subscribed because it is optional and has no effect on whether
        /// registration is allowed.
        /// </summary>
        void AddEvents()
        {
            registerAccountButton.Click += RegisterAccountButtonView_Click;
            lastNameEditTextView.EditorAction += LastNameEditTextView_EditorAction;
            termsAndConditionsCheckBox.CheckedChange += RequiredCheckBox_CheckedChange;
            ageCheckBox.CheckedChange += RequiredCheckBox_CheckedChange;
            privacyPolicyCheckBox.CheckedChange += RequiredCheckBox_CheckedChange;
        }

        void RemoveEvents()
        {
            registerAccountButton.Click -= RegisterAccountButtonView_Click;
            lastNameEditTextView.EditorAction -= LastNameEditTextView_EditorAction;
            termsAndConditionsCheckBox.CheckedChange -= RequiredCheckBox_CheckedChange;
            ageCheckBox.CheckedChange -= RequiredCheckBox_CheckedChange;
            privacyPolicyCheckBox.CheckedChange -= RequiredCheckBox_CheckedChange;
        }

        /// <summary>
        /// Runs for button taps and, through PerformClick, for editor actions on the last-name
        /// field, so both paths send the same request.
        /// </summary>
        private async void RegisterAccountButtonView_Click(object sender, EventArgs e)
        {
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent() { ViewName = ViewName, Action = QAnalyticsEventAction.PressedRegisterButton.ToString(), Entity = QAnalyticsEventEntity.Account.ToString() });

            var registerAccount = new QRegisterAccountRequestModel();
            registerAccount.Email = emailEditTextView.Text;
            registerAccount.Password = passwordEditTextView.Text;
            registerAccount.ConfirmPassword = confirmPasswordEditTextView.Text;
            registerAccount.FirstName = firstNameEditTextView.Text;
            registerAccount.LastName = lastNameEditTextView.Text;
            // The three required consents collapse into one flag; the request is true only when
            // every one of them is checked.
            registerAccount.AgreeToTerms = termsAndConditionsCheckBox.Checked && privacyPolicyCheckBox.Checked && ageCheckBox.Checked;
            registerAccount.AgreeToMarketingEmails = marketingOptInCheckBox.Checked;
            registerAccount.Country = selectedCountry != null ? selectedCountry.Code : System.String.Empty;

            // The button is locked for the duration of the awaited call so repeated taps cannot
            // start a second registration.
            registerAccountButton.Enabled = false;
            registerAccountButton.Alpha = 0.25f;

          


            StartLoadingAnimation();
            try
            {
                // Only a true result logs the registration page event and closes the screen; a
                // false result or a thrown exception leaves the form in place, and the finally
                // block restores the button so the user can retry.
                if (await QContext.AccountManager.RegisterAccount(registerAccount))
                {
                    AnalyticsManager.Enqueue(new QClientAnalyticsEvent() { ViewName = ViewName, Action = QAnalyticsEventAction.PageLoad.ToString(), Entity = QAnalyticsEventEntity.AccountRegistration.ToString() });

                    Finish();
                }
            }
            finally
            {
                StopLoadingAnimation();
                registerAccountButton.Alpha = 1f;
                registerAccountButton.Enabled = true;
            }
        }

        /// <summary>
        /// Any editor action from this field, such as the keyboard's done key, submits the form.
        /// </summary>
        private void LastNameEditTextView_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            registerAccountButton.PerformClick();
        }

        /// <summary>
        /// Computes state from all three required boxes each time; for example, with terms and
        /// privacy checked but age unchecked, the condition is false and the button stays dimmed at
        /// 0.25 and disabled.
        /// </summary>
        private void UpdateRegisterButtonState()
        {
            if (termsAndConditionsCheckBox.Checked && ageCheckBox.Checked && privacyPolicyCheckBox.Checked)
            {
                registerAccountButton.Alpha = 1f;
                registerAccountButton.Enabled = true;
            }
            else
            {
                registerAccountButton.Alpha = 0.25f;
                registerAccountButton.Enabled = false;
            }
        }

        /// <summary>
        /// Shared by the three required boxes; it ignores which one changed and recomputes from all
        /// of them.
        /// </summary>
        private void RequiredCheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            UpdateRegisterButtonState();
        }

        /// <summary>
        /// Picker callback: shows the chosen name on the selector in black text and stores the
        /// country so the next register click sends its Code; the button state recomputation does
        /// not depend on the country.
        /// </summary>
        public void OnSelectCountry(Country country)
        {
            selectCountryButton.SetTextColor(Android.Graphics.Color.Black);
            selectCountryButton.Text = country.Name;
            selectedCountry = country;
            UpdateRegisterButtonState();
        }
    }
}
