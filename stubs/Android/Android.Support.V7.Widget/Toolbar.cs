// Stands in for Android.Support.V7.Widget.Toolbar of the Xamarin Android support library
// (android.support.v7.widget.Toolbar): a bar at the top of a screen. As an activity's action bar it holds
// the title (a text view, its first child) and the up button (a view with the id android:Home, described
// "Navigate up"), which the host can tap.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    [Register("android/support/v7/widget/Toolbar", DoNotGenerateAcw = true)]
    public class Toolbar : ViewGroup
    {
        TextView titleView;
        ImageView navigationButton;
        Action navigate;

        public Toolbar(Context context)
            : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Shows the title, or takes it away when it is empty, as Android's toolbar does.
        /// </summary>
        internal void SetTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                if (titleView != null)
                {
                    RemoveView(titleView);
                }
                return;
            }
            if (titleView == null)
            {
                titleView = new TextView(Context);
            }
            if (titleView.ParentGroup == null)
            {
                AddView(titleView, 0);
            }
            titleView.Text = title;
        }

        /// <summary>
        /// Shows the up button, whose tap runs the action; a null action takes it away.
        /// </summary>
        internal void SetNavigationButton(Action action)
        {
            navigate = action;
            if (action == null)
            {
                if (navigationButton != null)
                {
                    RemoveView(navigationButton);
                }
                return;
            }
            if (navigationButton == null)
            {
                navigationButton = new ImageView(Context);
                navigationButton.Id = Android.Resource.Id.Home;
                navigationButton.ContentDescription = "Navigate up";
                navigationButton.Click += (sender, e) =>
                {
                    if (navigate != null)
                    {
                        navigate();
                    }
                };
            }
            if (navigationButton.ParentGroup == null)
            {
                AddView(navigationButton);
            }
        }
    }
}
