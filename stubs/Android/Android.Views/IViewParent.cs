// Stands in for Android.Views.IViewParent of Xamarin's Mono.Android (android.view.ViewParent): what holds
// a view, a ViewGroup in the stand-in.
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/ViewParent")]
    public interface IViewParent : IJavaObject
    {
        void RequestLayout();

        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }
}
