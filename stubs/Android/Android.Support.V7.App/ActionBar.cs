// Stands in for Android.Support.V7.App.ActionBar of the Xamarin Android support library
// (android.support.v7.app.ActionBar), as a toolbar set with SetSupportActionBar gives it: the title and
// the up button go onto the toolbar, and a tap on the up button reaches the activity as the options item
// android.R.id.home.
using Android.App;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;

namespace Android.Support.V7.App
{
    [Register("android/support/v7/app/ActionBar", DoNotGenerateAcw = true)]
    public class ActionBar : Java.Lang.Object
    {
        readonly Activity activity;
        readonly Toolbar toolbar;
        string title;
        bool showTitle = true;

        internal ActionBar(Activity activity, Toolbar toolbar)
        {
            this.activity = activity;
            this.toolbar = toolbar;
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                toolbar.SetTitle(showTitle ? value : null);
            }
        }

        /// <summary>
        /// The drawable resource of the up button, if one was set.
        /// </summary>
        internal int HomeAsUpIndicator { get; private set; }

        internal bool HomeButtonEnabled { get; private set; }

        internal bool ShowHome { get; private set; }

        public void Hide()
        {
            toolbar.Visibility = ViewStates.Gone;
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            toolbar.SetNavigationButton(showHomeAsUp ? NavigateUp : (System.Action) null);
        }

        public void SetDisplayShowHomeEnabled(bool showHome)
        {
            ShowHome = showHome;
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
            this.showTitle = showTitle;
            toolbar.SetTitle(showTitle ? title : null);
        }

        public void SetHomeAsUpIndicator(int resId)
        {
            HomeAsUpIndicator = resId;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }

        void NavigateUp()
        {
            activity.OnOptionsItemSelected(new MenuItemImpl(Android.Resource.Id.Home, 0, title));
        }
    }
}
