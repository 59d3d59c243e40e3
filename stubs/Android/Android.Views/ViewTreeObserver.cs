// Stands in for Android.Views.ViewTreeObserver of Xamarin's Mono.Android (android.view.ViewTreeObserver):
// keeps the global-layout listeners of a view tree and tells them when a layout pass of the tree is
// dispatched.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/ViewTreeObserver", DoNotGenerateAcw = true)]
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> globalLayoutListeners = new List<IOnGlobalLayoutListener>();

        internal ViewTreeObserver()
        {
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            globalLayoutListeners.Add(listener);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim)
        {
            globalLayoutListeners.Remove(victim);
        }

        /// <summary>
        /// The name before API 16 of RemoveOnGlobalLayoutListener.
        /// </summary>
        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim)
        {
            RemoveOnGlobalLayoutListener(victim);
        }

        /// <summary>
        /// Tells each listener that the tree was laid out.
        /// </summary>
        public void DispatchOnGlobalLayout()
        {
            foreach (IOnGlobalLayoutListener listener in globalLayoutListeners.ToArray())
            {
                listener.OnGlobalLayout();
            }
        }

        [Register("android/view/ViewTreeObserver$OnGlobalLayoutListener")]
        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }
    }
}
