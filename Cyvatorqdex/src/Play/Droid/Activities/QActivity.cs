/*
 * Base activity that shows the toolbar_activity layout with its toolbar as the support action bar,
 * and registers itself as the shared current Android context in both OnCreate and OnResume, so the
 * last created or resumed activity is the one stored. On API 21 and later it colours the status
 * bar from a colour resource and switches to the light status-bar style when that colour is
 * bright. The analytics manager is read lazily from QContext. InitializeMainActivity sets the
 * library manager's repository and action switches and gives it the app's assemblies.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid.Activities
{
	[Activity (Label = "qdex", Theme = "@style/Theme.Codex" )]
	public abstract class QActivity : AppCompatActivity, IQAnalyticsView
	{

		public abstract string ViewName {
		get; }

		public IQAnalyticsManager AnalyticsManager {
			get {
				return analyticsManager.Value;
			}
		}

		/// <summary>
		/// QContext.AnalyticsManager is not read until AnalyticsManager is first accessed, and that
		/// value is then cached for this activity instance.
		/// </summary>
		private readonly Lazy<IQAnalyticsManager> analyticsManager = new Lazy<IQAnalyticsManager>(()
		                                                                                           => QContext.AnalyticsManager);

		public void InitializeMainActivity(bool enableLibrary = true)
		{
			// Both switches always get the same value, so passing false turns off repository and
			// actions together.
			QContext.LibraryManager.IsRepositoryEnabled = enableLibrary;
			QContext.LibraryManager.IsActionsEnabled = enableLibrary;

			QContext.LibraryManager.Assemblies = QAppResources.Assemblies;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			QAndroidContext.CurrentContext = this;
			SetContentView(Resource.Layout.toolbar_activity);

			// The null check lets setup continue when no view with this id is found; the action
			// bar is then not set from a toolbar.
			Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)
				FindViewById(Resource.Id.toolbar_toolbar_id);
			if (toolbar != null)
			{
				SetSupportActionBar(toolbar);
				SupportActionBar.SetDisplayShowTitleEnabled(true);
				SupportActionBar.SetDisplayShowHomeEnabled (true);
				SupportActionBar.SetHomeButtonEnabled (true);
				ViewGroup viewGroup = toolbar;
				// Only a TextView as the toolbar's first child gets the fixed content description;
				// any other child type makes the cast yield null and the step is skipped.
				TextView textView = viewGroup.GetChildAt(0) as TextView;
				if (textView != null)
				{
					textView.ContentDescription = "ViewTitle";
				}
			}
			
			// Status-bar colouring needs API 21 or later, so older devices keep the theme's status
			// bar.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
			{
				View v = this.Window.DecorView;
				if (v != null)
				{
					Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
					Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
					// The colour is rebuilt from its red, green and blue parts, which drops any
					// alpha, so the status bar gets an opaque colour.
					int baseColor = ContextCompat.GetColor(this, Resource.Color.base_bar_color);
					int baseRed = Android.Graphics.Color.GetRedComponent(baseColor);
					int baseGreen = Android.Graphics.Color.GetGreenComponent(baseColor);
					int baseBlue = Android.Graphics.Color.GetBlueComponent(baseColor);
					Window.SetStatusBarColor(Android.Graphics.Color.Rgb(baseRed,baseGreen,baseBlue));
					// This weighted brightness runs 0 to 255; white (255,255,255) gives 255 and
					// takes the light style, while black gives 0 and keeps the default.
					if ((0.299 * baseRed + 0.587 * baseGreen + 0.114 * baseBlue) > 186)
					{
						// The assignment replaces the decor view's other system UI visibility
						// flags rather than adding to them.
						v.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
					}
				}
			}
		}

		protected override void OnResume()
		{
			base.OnResume ();
			// sets the context to this activity. 
			QAndroidContext.CurrentContext = this;
		}

		/// <summary>
		/// Override this method to release cached resources
		/// </summary>
		public override void OnLowMemory()
		{
			base.OnLowMemory();
		}


	}
}
