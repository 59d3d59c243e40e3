// Part of the Android stand-in (no counterpart in Mono.Android): what the widgets show beside the
// activity's window (toasts, popup windows, popup menus), and what a user does to them: pick a popup
// menu's item, drag a seek bar, touch a view. The UI loop is run after each, as when the host taps a
// view.
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public static partial class Device
    {
        /// <summary>
        /// The texts of the toasts shown so far, oldest first.
        /// </summary>
        public static IList<string> ShownToasts
        {
            get { return Toast.Shown.Select(toast => toast.Text).ToList(); }
        }

        /// <summary>
        /// The popup windows on screen (list popups among them), in the order they were shown; each
        /// shows its ContentView.
        /// </summary>
        public static IList<PopupWindow> ShownPopups
        {
            get { return PopupWindow.Showing; }
        }

        /// <summary>
        /// The popup menus on screen, in the order they were shown.
        /// </summary>
        public static IList<PopupMenu> ShownPopupMenus
        {
            get { return PopupMenu.Showing; }
        }

        /// <summary>
        /// Picks a shown, enabled item of a popup menu: its click listener hears of it and the menu
        /// closes. True when a listener took the click.
        /// </summary>
        public static bool SelectMenuItem(PopupMenu menu, IMenuItem item)
        {
            if (!item.IsVisible || !item.IsEnabled)
            {
                return false;
            }
            bool handled = menu.PerformItemClick(item);
            RunUiLoop();
            return handled;
        }

        /// <summary>
        /// The text a text view shows: its text, or a dot for each character of a password.
        /// </summary>
        public static string GetShownText(TextView view)
        {
            return view.DisplayedText;
        }

        /// <summary>
        /// Drags a shown, enabled seek bar's thumb to a progress.
        /// </summary>
        public static bool Slide(SeekBar seekBar, int progress)
        {
            if (!IsShown(seekBar) || !seekBar.Enabled)
            {
                return false;
            }
            seekBar.SlideTo(progress);
            RunUiLoop();
            return true;
        }

        /// <summary>
        /// Touches a view at x, y (in its own pixels) with the action (down, move, up …); true when the
        /// view took the touch.
        /// </summary>
        public static bool Touch(View view, MotionEventActions action, float x, float y)
        {
            bool handled = view.DispatchTouchEvent(new MotionEvent(action, new[] { x }, new[] { y }));
            RunUiLoop();
            return handled;
        }
    }
}
