// Stands in for Android.Support.V7.App.AppCompatActivity of the Xamarin Android support library
// (android.support.v7.app.AppCompatActivity): the activity base class of the app's screens. The app's
// themes have no action bar of their own, so SupportActionBar is null until a toolbar of the layout is
// made the action bar with SetSupportActionBar.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;

namespace Android.Support.V7.App
{
    [Register("android/support/v7/app/AppCompatActivity", DoNotGenerateAcw = true)]
    public class AppCompatActivity : FragmentActivity
    {
        /// <summary>
        /// The window features asked for.
        /// </summary>
        readonly HashSet<int> windowFeatures = new HashSet<int>();

        public AppCompatActivity()
        {
        }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// Whether the window's indeterminate progress indicator is shown.
        /// </summary>
        internal bool SupportProgressBarIndeterminateVisible { get; private set; }

        /// <summary>
        /// Makes the toolbar the activity's action bar: it shows the activity's title (its Title, else
        /// its label) and, when asked, the up button.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar)
        {
            if (toolbar == null)
            {
                SupportActionBar = null;
                return;
            }
            string title = Title;
            if (title == null)
            {
                ActivityAttribute attribute = GetType().GetCustomAttribute<ActivityAttribute>(false);
                title = attribute != null ? attribute.Label : null;
            }
            SupportActionBar = new ActionBar(this, toolbar);
            SupportActionBar.Title = title;
        }

        /// <summary>
        /// Asks for a window feature (no title, progress …); true when the window takes it.
        /// </summary>
        public bool SupportRequestWindowFeature(int featureId)
        {
            windowFeatures.Add(featureId);
            return true;
        }

        public void SetSupportProgressBarIndeterminateVisibility(bool visible)
        {
            SupportProgressBarIndeterminateVisible = visible;
        }
    }
}
