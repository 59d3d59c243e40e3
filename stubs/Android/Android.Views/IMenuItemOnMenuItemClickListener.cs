// Stands in for Android.Views.IMenuItemOnMenuItemClickListener of Xamarin's Mono.Android
// (android.view.MenuItem.OnMenuItemClickListener).
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/MenuItem$OnMenuItemClickListener")]
    public interface IMenuItemOnMenuItemClickListener : IJavaObject
    {
        bool OnMenuItemClick(IMenuItem item);
    }
}
