// Stands in for Android.Views.IMenu of Xamarin's Mono.Android (android.view.Menu): the items of an
// options or popup menu.
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/Menu")]
    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        int Size();
    }
}
