/*
 * Asks the user to confirm account deletion. An HTML notice loads into a WebView, Cancel closes
 * the screen, and Delete Anyway calls the account manager's DeleteAccount while a spinner shows in
 * a toolbar menu item. OnCreate wires the two buttons through AddEvents, and OnDestroy unhooks
 * them through RemoveEvents. The spinner relies on OnCreateOptionsMenu having stored the menu
 * item, because StartLoadingAnimation and StopLoadingAnimation set the progress bar as that item's
 * action view.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Play.Core;
using System;
using Unity;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Cyvator.qdex.Play.Droid.Activities
{
  [Activity(Label = "Delete Account", Theme = "@style/Theme.Dialog", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
  public class QDeleteAccountConfirmationActivity : QNativeActivityBase
  {
    private const string viewName = "DeleteAccountConfirmation";
    private IQAccountManager accountManager;
    private WebView deleteAccountContent;
    private Button cancelButton;
    private Button confirmDeleteAccountButton;
    private ProgressBar progressBar;
    private IMenuItem progressBarMenuItem;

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
      SetContentView(Resource.Layout.delete_account_activity);

      Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.settings_toolbar_id);
      SetSupportActionBar(toolbar);
      SupportActionBar.SetDisplayHomeAsUpEnabled(true);

      accountManager = QContext.Container.Resolve<IQAccountManager>();

      deleteAccountContent = FindViewById<WebView>(Resource.Id.delete_account_content);
      cancelButton = FindViewById<Button>(Resource.Id.delete_account_cancel_button);
      confirmDeleteAccountButton = FindViewById<Button>(Resource.Id.delete_account_confirm_button);
      cancelButton.Text = "Cancel";
      confirmDeleteAccountButton.Text = "Delete Anyway";
      deleteAccountContent.LoadData(PlayCoreResources.DeleteAccountContent, "text/html; charset=utf-8", "UTF-8");
      // The colour string is #AARRGGBB, so the leading ff makes the WebView background opaque.
      deleteAccountContent.SetBackgroundColor(Color.ParseColor("#fff3f2f3"));
      // Built in code rather than taken from the layout; it only appears once
      // StartLoadingAnimation sets it as the menu item's action view.
      progressBar = new ProgressBar(this);
      progressBar.Indeterminate = true;
      progressBar.Visibility = ViewStates.Visible;
      progressBar.IndeterminateDrawable.SetColorFilter(Color.White, PorterDuff.Mode.Multiply);

      AddEvents();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      RemoveEvents();
    }

    #region Events

    private void AddEvents()
    {
      cancelButton.Click += CancelButton_Click;
      confirmDeleteAccountButton.Click += ConfirmDeleteAccountButton_Click;
    }

    private void RemoveEvents()
    {
      cancelButton.Click -= CancelButton_Click;
      confirmDeleteAccountButton.Click -= ConfirmDeleteAccountButton_Click;
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
      Finish();
    }

    private async void ConfirmDeleteAccountButton_Click(object sender, EventArgs e)
    {
      // The button stays disabled during the await, so a second tap cannot start another deletion
      // request.
      StartLoadingAnimation();
      confirmDeleteAccountButton.Enabled = false;

      try
      {
        // Finish runs only when DeleteAccount reports true; on false the screen stays open for
        // another attempt.
        if (await accountManager.DeleteAccount())
        {
          Finish();
        }
      }
      finally
      {
        // This block restores the spinner and the button whether the call returned true, returned
        // false or threw. An exception still propagates afterwards out of this async void handler.
        StopLoadingAnimation();
        confirmDeleteAccountButton.Enabled = true;
      }
    }
    #endregion

    #region Menu Events

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
      MenuInflater.Inflate(Resource.Menu.delete_account_menu, menu);
      // Stores the item that later hosts the spinner; returning true makes the menu show.
      progressBarMenuItem = menu.FindItem(Resource.Id.delete_account_menu_item);
      return true;
    }

    protected override void StartLoadingAnimation()
    {
      // The spinner is attached before the base animation starts, and StopLoadingAnimation
      // detaches it only after the base stops, in mirrored order.
      progressBarMenuItem.SetActionView(progressBar);
      base.StartLoadingAnimation();
    }

    protected override void StopLoadingAnimation()
    {
      base.StopLoadingAnimation();
      progressBarMenuItem.SetActionView(null);
    }
    #endregion
  }
}
