// Stands in for Android.Widget.PopupMenu of Xamarin's Mono.Android (android.widget.PopupMenu): a menu
// shown beside an anchor view. Shown menus are kept (Showing) for the host to print; the host's pick
// (PerformItemClick) goes to the click listener, then the menu closes and the dismiss listener hears of
// it, as on Android.
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/PopupMenu", DoNotGenerateAcw = true)]
    public class PopupMenu : Java.Lang.Object
    {
        static readonly List<PopupMenu> showing = new List<PopupMenu>();

        readonly Context context;
        readonly MenuBuilder menu = new MenuBuilder();
        IOnMenuItemClickListener menuItemClickListener;
        IOnDismissListener dismissListener;

        public PopupMenu(Context context, View anchor)
        {
            this.context = context;
            Anchor = anchor;
        }

        /// <summary>
        /// The popup menus on screen, in the order they were shown.
        /// </summary>
        internal static IList<PopupMenu> Showing
        {
            get
            {
                lock (showing)
                {
                    return new List<PopupMenu>(showing);
                }
            }
        }

        internal View Anchor { get; }

        public IMenu Menu
        {
            get { return menu; }
        }

        public MenuInflater MenuInflater
        {
            get { return new MenuInflater(context); }
        }

        public void Inflate(int menuRes)
        {
            MenuInflater.Inflate(menuRes, menu);
        }

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            menuItemClickListener = listener;
        }

        public void SetOnDismissListener(IOnDismissListener listener)
        {
            dismissListener = listener;
        }

        public void Show()
        {
            lock (showing)
            {
                if (showing.Contains(this))
                {
                    return;
                }
                showing.Add(this);
            }
        }

        public void Dismiss()
        {
            lock (showing)
            {
                if (!showing.Remove(this))
                {
                    return;
                }
            }
            if (dismissListener != null)
            {
                dismissListener.OnDismiss(this);
            }
        }

        /// <summary>
        /// The user picks an item: its own click listener, else the menu's, then the menu closes;
        /// true when a listener took the click.
        /// </summary>
        internal bool PerformItemClick(IMenuItem item)
        {
            MenuItemImpl impl = item as MenuItemImpl;
            bool handled = impl != null && impl.ClickListener != null && impl.ClickListener.OnMenuItemClick(item);
            if (!handled && menuItemClickListener != null)
            {
                handled = menuItemClickListener.OnMenuItemClick(item);
            }
            Dismiss();
            return handled;
        }

        [Register("android/widget/PopupMenu$OnMenuItemClickListener")]
        public interface IOnMenuItemClickListener : IJavaObject
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        [Register("android/widget/PopupMenu$OnDismissListener")]
        public interface IOnDismissListener : IJavaObject
        {
            void OnDismiss(PopupMenu menu);
        }
    }
}
