/*
 * Shows a dialog-styled screen whose body is HTML text from CoreResources, rendered with tappable
 * links. The base-class view, scroll view, progress bar and view name overrides all return null.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Cyvator.qdex.Play.Droid.Activities
{
  [Activity(Label = "Settings", Theme = "@style/Theme.Dialog", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
  public class QAboutqdexActivity : QNativeActivityBase
  {
    private TextView aboutText;

    public override View RootView => null;

    public override ScrollView ScrollView => null;

    public override ProgressBar ProgressBar => null;

    public override string ViewName => null;

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      //To fix null status bar issue
      if (!QContext.Device.IsTablet)
      {
        // SetTheme runs before SetContentView so that the inflated layout picks up the full-screen
        // dialog theme. Tablets keep the dialog theme named in the attribute.
        SetTheme(Resource.Style.Theme_FullScreenDialog);
      }
      SetContentView(Resource.Layout.about_qdex_activity);
      
      Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.settings_toolbar_id);
      SetSupportActionBar(toolbar);
      SupportActionBar.SetDisplayHomeAsUpEnabled(true);

      aboutText = FindViewById<TextView>(Resource.Id.about_text);
      // LinkMovementMethod makes the links in the parsed HTML respond to taps.
      aboutText.MovementMethod = LinkMovementMethod.Instance;
      // Android N and later need the flags overload, and ModeLegacy parses the same way as the
      // single-argument call used below on older versions.
      if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
      {
        aboutText.SetText(Android.Text.Html.FromHtml(CoreResources.SettingsAboutqdexContent, FromHtmlOptions.ModeLegacy), TextView.BufferType.Spannable);
      }
      else
      {
        aboutText.SetText(Android.Text.Html.FromHtml(CoreResources.SettingsAboutqdexContent), TextView.BufferType.Spannable);
      }
    }
  }
}
