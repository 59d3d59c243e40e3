// Part of the Android stand-in: the menu that an activity's options menu and a popup menu hold (Android's
// internal com.android.internal.view.menu.MenuBuilder and MenuItemImpl). The host lists its items and
// picks one.
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.Views
{
    internal sealed class MenuBuilder : Java.Lang.Object, IMenu
    {
        readonly List<MenuItemImpl> items = new List<MenuItemImpl>();

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // groupId is dropped here, whereas Android keeps it on the item for the group calls;
            // every item in this stub is groupless.
            MenuItemImpl item = new MenuItemImpl(itemId, order, title);
            int index = items.Count;
            while (index > 0 && items[index - 1].Order > order)
            {
                index--;
            }
            items.Insert(index, item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            return items.FirstOrDefault(item => item.ItemId == id);
        }

        public IMenuItem GetItem(int index)
        {
            return items[index];
        }

        public int Size()
        {
            return items.Count;
        }

        internal IEnumerable<MenuItemImpl> Items
        {
            get { return items; }
        }
    }

    internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        public MenuItemImpl(int itemId, int order, string title)
        {
            ItemId = itemId;
            Order = order;
            Title = title;
            IsEnabled = true;
            IsVisible = true;
        }

        public int ItemId { get; }

        public int Order { get; }

        public string Title { get; private set; }

        public bool IsEnabled { get; private set; }

        public bool IsVisible { get; private set; }

        public View ActionView { get; private set; }

        public ShowAsAction ShowAsAction { get; private set; }

        public IMenuItemOnMenuItemClickListener ClickListener { get; private set; }

        public IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public bool IsCheckable { get; private set; }

        public bool IsChecked { get; private set; }

        public IMenuItem SetCheckable(bool checkable)
        {
            IsCheckable = checkable;
            return this;
        }

        /// <summary>
        /// Checks the item; an item that is not checkable stays unchecked, as on Android.
        /// </summary>
        public IMenuItem SetChecked(bool @checked)
        {
            IsChecked = IsCheckable && @checked;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetActionView(View view)
        {
            ActionView = view;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum)
        {
            ShowAsAction = actionEnum;
        }

        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
        {
            ClickListener = menuItemClickListener;
            return this;
        }
    }
}
