// Stands in for Android.Views.TouchDelegate of Xamarin's Mono.Android (android.view.TouchDelegate): lets a
// parent hand touches inside a larger area to one of its children.
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/TouchDelegate", DoNotGenerateAcw = true)]
    public class TouchDelegate : Java.Lang.Object
    {
        public TouchDelegate(Rect bounds, View delegateView)
        {
            Bounds = bounds;
            DelegateView = delegateView;
        }

        /// <summary>
        /// The area, in the parent's coordinates, whose touches go to the delegate view.
        /// </summary>
        internal Rect Bounds { get; }

        internal View DelegateView { get; }
    }
}
