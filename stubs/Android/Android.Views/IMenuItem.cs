// Stands in for Android.Views.IMenuItem of Xamarin's Mono.Android (android.view.MenuItem): one item of a
// menu, which the host lists and picks.
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/MenuItem")]
    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        bool IsEnabled { get; }

        bool IsVisible { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetCheckable(bool checkable);

        IMenuItem SetChecked(bool @checked);

        IMenuItem SetEnabled(bool enabled);

        IMenuItem SetVisible(bool visible);

        IMenuItem SetActionView(View view);

        void SetShowAsAction(ShowAsAction actionEnum);

        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
    }
}
