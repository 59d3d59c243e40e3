/*
 * Turns the document reading activity into a floating, dimmed dialog that outside code positions
 * and sizes through Update. It reports its lifecycle through two events: OnActivityCreated fires
 * 750 milliseconds after every resume, and OnActivityDestroy fires before the base teardown.
 * OnCreate registers the activity as the current module callout's DocumentActivity and switches
 * the loading placeholder to its progress bar.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Models;
using System;
using System.Diagnostics;

namespace Cyvator.qdex.Play.Droid.Activities
{
  [Activity(Label = "Settings", Theme = "@style/Theme.Dialog", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
  public class QDocumentReadingActivityDialog : QDocumentReadingActivity
  {
    public event EventHandler OnActivityDestroy;
    public event EventHandler OnActivityCreated;

    public void Update(Point point, Size size)
    {
      // Assigning Attributes back applies the edits. With the Left|Top gravity set in OnCreate, X
      // and Y are offsets from the top-left corner.
      WindowManagerLayoutParams attributes = Window.Attributes;
      attributes.X = point.X;
      attributes.Y = point.Y;
      attributes.Width = size.Width;
      attributes.Height = size.Height;
      Window.Attributes = attributes;
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      QAndroidContext.CurrentModuleCallout.DocumentActivity = this;

      SupportActionBar.Hide();

      // Dialog container.
      WindowManagerLayoutParams attributes = Window.Attributes;
      // 0.2 is a light dim on the 0 to 1 scale, and it shows only because the DimBehind flag is
      // added next.
      attributes.DimAmount = 0.2f;
      Window.Attributes = attributes;
      Window.AddFlags(WindowManagerFlags.DimBehind);
      Window.SetGravity(GravityFlags.Left | GravityFlags.Top);
      Window.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.rounded_corners_transparent_10dp, Theme));
      FrameLayout decorView = (FrameLayout)Window.DecorView;
      // Posted so that the lookup runs after layout. It expects the toolbar container, then its
      // first child, then that child's first child, with the three loading views stored on it as
      // tags.
      decorView.Post(() =>
      {
        View view = ((ViewGroup)decorView.FindViewById<FrameLayout>(Resource.Id.toolbar_container_id).GetChildAt(0)).GetChildAt(0); // toolbar_container_id > ViewPager > ScrollView.
        ((View)view.GetTag(Resource.Id.module_loading_text_id)).Visibility = ViewStates.Invisible;
        ((View)view.GetTag(Resource.Id.module_loading_image_id)).Visibility = ViewStates.Gone;
        ((View)view.GetTag(Resource.Id.module_loading_progress_bar_id)).Visibility = ViewStates.Visible;
      });
    }

    protected override void OnDestroy()
    {
      OnActivityDestroy?.Invoke(this, null);
      base.OnDestroy();
    }

    protected override void OnResume()
    {
      FrameLayout decorView = (FrameLayout)Window.DecorView;
      // Runs after each resume, not only the first, so subscribers hear OnActivityCreated again
      // whenever the activity returns.
      decorView.PostDelayed(() =>
      {
        OnActivityCreated?.Invoke(this, new EventArgs());
      }, 750);
      base.OnResume();
    }
  }
}
