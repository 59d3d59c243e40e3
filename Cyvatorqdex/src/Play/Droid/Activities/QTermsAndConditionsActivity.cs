/*
 * Holds the user on a consent screen. Agree is enabled only while the terms, privacy-policy and
 * age boxes are all checked, and tapping it sends consent flags through the account manager,
 * closing the screen on success. Back, outside taps and the up arrow are all disabled, so the
 * other exit is Cancel. Cancel shows a confirm alert whose dismissal logs the session out, and the
 * screen closes once the account manager reports a successful logout. The account refresh timer is
 * stopped in OnCreate and restarted in OnDestroy.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Play.Core;
using System;
using Unity;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Cyvator.qdex.Play.Droid.Activities
{
  /// <summary>
  /// Orientation is absent from ConfigurationChanges, so a rotation recreates the activity and
  /// OnCreate resets every checkbox to unchecked.
  /// </summary>
  [Activity(Label = "Terms and Conditions", Theme = "@style/Theme.Dialog", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize)]
  public class QTermsAndConditionsActivity : QNativeActivityBase
  {
    private const string viewName = "TermsAndConditions";
    /// <summary>
    /// The two link strings hold HTML that OnCreate parses into the checkbox labels.
    /// </summary>
    private readonly string termsAndConditionsLink = PlayCoreResources.TermsAndConditionsLink;
    private readonly string privacyPolicyLink = PlayCoreResources.PrivacyPolicyLink;
    private readonly string ageVerificationText = PlayCoreResources.AgeVerificationText;
    private readonly string marketingOptInText = PlayCoreResources.MarketingOptInText;
    private readonly string dismissTermsAlertTitle = PlayCoreResources.TermsAndConditionsDismissAlertTitle;
    private readonly string dismissTermsAlertContent = PlayCoreResources.TermsAndConditionsAlertContent;
    private IQAccountManager accountManager;
    private Button cancelButton;
    private Button agreeButton;
    private CheckBox termsAndConditionsCheckBox;
    private CheckBox ageCheckBox;
    private CheckBox privacyPolicyCheckBox;
    private CheckBox marketingOptInCheckBox;
    private ProgressBar progressBar;
    private IMenuItem progressBarMenuItem;
    private QAlert dismissTermsAlert;

    public override View RootView => null;

    public override ScrollView ScrollView => null;

    public override ProgressBar ProgressBar => progressBar;

    public override string ViewName => viewName;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      // to fix null status bar issue
      if (!QContext.Device.IsTablet)
      {
        SetTheme(Resource.Style.Theme_FullScreenDialog);
      }
      SetContentView(Resource.Layout.terms_and_conditions_activity);

      accountManager = QContext.Container.Resolve<IQAccountManager>();
      // Paused for as long as this screen exists; OnDestroy restarts it.
      accountManager.StopRefreshTimer();

      Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.settings_toolbar_id);
      SetSupportActionBar(toolbar);
      // No up arrow and no finish on outside touch, together with the empty OnBackPressed, stop
      // the screen from being dismissed without a choice.
      SupportActionBar.SetDisplayHomeAsUpEnabled(false);
      SetFinishOnTouchOutside(false);

      cancelButton = FindViewById<Button>(Resource.Id.terms_cancel_button);
      agreeButton = FindViewById<Button>(Resource.Id.terms_agree_button);
      termsAndConditionsCheckBox = FindViewById<CheckBox>(Resource.Id.terms_agree_checkbox);
      termsAndConditionsCheckBox.Checked = false;
      // LinkMovementMethod lets the links inside a checkbox label be tapped.
      termsAndConditionsCheckBox.MovementMethod = LinkMovementMethod.Instance;
      privacyPolicyCheckBox = FindViewById<CheckBox>(Resource.Id.terms_privacy_policy_checkbox);
      privacyPolicyCheckBox.Checked = false;
      privacyPolicyCheckBox.MovementMethod = LinkMovementMethod.Instance;
      // Android N and later need the flags overload, and ModeLegacy matches the older
      // single-argument parsing.
      if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
      {
        termsAndConditionsCheckBox.SetText(Html.FromHtml(termsAndConditionsLink, FromHtmlOptions.ModeLegacy), TextView.BufferType.Spannable);
        privacyPolicyCheckBox.SetText(Html.FromHtml(privacyPolicyLink, FromHtmlOptions.ModeLegacy), TextView.BufferType.Spannable);
      }
      else
      {
        termsAndConditionsCheckBox.SetText(Html.FromHtml(termsAndConditionsLink), TextView.BufferType.Spannable);
        privacyPolicyCheckBox.SetText(Html.FromHtml(privacyPolicyLink), TextView.BufferType.Spannable);
      }
      ageCheckBox = FindViewById<CheckBox>(Resource.Id.terms_age_checkbox);
      ageCheckBox.Checked = false;
      ageCheckBox.Text = ageVerificationText;
      marketingOptInCheckBox = FindViewById<CheckBox>(Resource.Id.terms_marketing_opt_in_checkbox);
      marketingOptInCheckBox.Checked = false;
      marketingOptInCheckBox.Text = marketingOptInText;

      progressBar = new ProgressBar(this);
      progressBar.Indeterminate = true;
      progressBar.Visibility = ViewStates.Visible;
      progressBar.IndeterminateDrawable.SetColorFilter(Color.White, PorterDuff.Mode.Multiply);

      // Built once and reused. CancelButton_Click shows it, and its OnDismissed event triggers the
      // logout.
      dismissTermsAlert = new QAlert(dismissTermsAlertTitle, dismissTermsAlertContent);

      // Runs before AddEvents, so the button starts disabled at 0.2 alpha while all the boxes are
      // unchecked.
      UpdateAgreeButtonState();

      AddEvents();
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
      MenuInflater.Inflate(Resource.Menu.terms_conditions_menu, menu);
      progressBarMenuItem = menu.FindItem(Resource.Id.terms_conditions_menu_item);
      return true;
    }

    public override void OnBackPressed()
    {
      // to prevent terms acceptance dismissal
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      accountManager.StartRefreshTimer();
      RemoveEvents();
    }

    #region Protected Methods

    protected override void StartLoadingAnimation()
    {
      // Relies on OnCreateOptionsMenu having stored progressBarMenuItem. The spinner is attached
      // before the base animation starts, and StopLoadingAnimation detaches it after the base
      // stops.
      progressBarMenuItem.SetActionView(progressBar);
      base.StartLoadingAnimation();
    }

    protected override void StopLoadingAnimation()
    {
      base.StopLoadingAnimation();
      progressBarMenuItem.SetActionView(null);
    }
    #endregion

    #region Private Methods

    private void AddEvents()
    {
      cancelButton.Click += CancelButton_Click;
      agreeButton.Click += AgreeButton_Click;
      // The terms, age and privacy boxes share one handler because each change only re-checks the
      // Agree button. The marketing box is optional and has no handler.
      termsAndConditionsCheckBox.CheckedChange += RequiredCheckBox_CheckedChange;
      ageCheckBox.CheckedChange += RequiredCheckBox_CheckedChange;
      dismissTermsAlert.OnDismissed += DismissTermsAlert_OnDismissed;
      accountManager.OnUserLoggedOut += AccountManager_OnUserLoggedOut;
      privacyPolicyCheckBox.CheckedChange += RequiredCheckBox_CheckedChange;
    }

    private void RemoveEvents()
    {
      cancelButton.Click -= CancelButton_Click;
      agreeButton.Click -= CancelButton_Click;
      termsAndConditionsCheckBox.CheckedChange -= RequiredCheckBox_CheckedChange;
      ageCheckBox.CheckedChange -= RequiredCheckBox_CheckedChange;
      dismissTermsAlert.OnDismissed -= DismissTermsAlert_OnDismissed;
      accountManager.OnUserLoggedOut -= AccountManager_OnUserLoggedOut;
      privacyPolicyCheckBox.CheckedChange -= RequiredCheckBox_CheckedChange;
    }

    private void UpdateAgreeButtonState()
    {
      // Example: with terms and privacy checked but age unchecked, the else branch gives a faded,
      // disabled button. The marketing opt-in never enters this test.
      if (termsAndConditionsCheckBox.Checked && ageCheckBox.Checked && privacyPolicyCheckBox.Checked)
      {
        agreeButton.Alpha = 1.0f;
        agreeButton.Enabled = true;
      }
      else
      {
        agreeButton.Alpha = 0.2f;
        agreeButton.Enabled = false;
      }
    }
    #endregion

    #region Events

    // Button Tap Events
    private void CancelButton_Click(object sender, EventArgs e)
    {
      dismissTermsAlert.ShowOKCancel();
    }

    private async void AgreeButton_Click(object sender, EventArgs e)
    {
      // Disabled and faded during the request so that repeated taps cannot send duplicate consent
      // updates.
      agreeButton.Enabled = false;
      agreeButton.Alpha = 0.2f;
      StartLoadingAnimation();

      try
      {
        // IsDataConsentGiven repeats the three-box test that enabled the button, while
        // IsEmailConsentGiven comes from the optional marketing box alone.
        QConsentFlags consentFlags = new QConsentFlags()
        {
          IsDataConsentGiven = termsAndConditionsCheckBox.Checked && privacyPolicyCheckBox.Checked && ageCheckBox.Checked,
          IsEmailConsentGiven = marketingOptInCheckBox.Checked
        };
        // Finish happens only on true. On false or an exception, this block and the finally below
        // restore the button so the user can retry.
        if (await accountManager.UpdateConsentStatus(consentFlags))
        {
          Finish();
        }
      }
      finally
      {
        StopLoadingAnimation();
        agreeButton.Alpha = 1.0f;
        agreeButton.Enabled = true;
      }
    }

    // CheckBox Touch Events
    private void RequiredCheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      UpdateAgreeButtonState();
    }

    //Alert Dismissed Events
    private void DismissTermsAlert_OnDismissed(object sender, EventArgs e)
    {
      // Logs out only the current session. The screen stays open until
      // AccountManager_OnUserLoggedOut sees a successful result.
      accountManager.Logout(QLogoutOption.CurrentSession, true, false);
    }

    private void AccountManager_OnUserLoggedOut(object sender, QUserLogoutEventArgs e)
    {
      // A failed logout leaves the user on the terms screen.
      if (e.Success)
      {
        Finish();
      }
    }
    #endregion
  }
}
