// Stands in for Android.Views.ShowAsAction of Xamarin's Mono.Android: where a menu item shows, with
// Android's values (MenuItem.SHOW_AS_ACTION_*).
using System;

namespace Android.Views
{
    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }
}
