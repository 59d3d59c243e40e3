// Stands in for Android.Widget.Toast of Xamarin's Mono.Android (android.widget.Toast): a short message
// shown for a while over the app. Shown toasts are kept (Shown) for the host to print.
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Widget
{
    [Register("android/widget/Toast", DoNotGenerateAcw = true)]
    public class Toast : Java.Lang.Object
    {
        static readonly List<Toast> shown = new List<Toast>();

        Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        /// <summary>
        /// The toasts shown so far, oldest first.
        /// </summary>
        internal static IList<Toast> Shown
        {
            get
            {
                lock (shown)
                {
                    return new List<Toast>(shown);
                }
            }
        }

        internal Context Context { get; }

        internal string Text { get; }

        internal ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context, text, duration);
        }

        public virtual void Show()
        {
            lock (shown)
            {
                shown.Add(this);
            }
        }
    }

    /// <summary>
    /// How long a toast shows, with Android's values (Toast.LENGTH_SHORT, LENGTH_LONG).
    /// </summary>
    public enum ToastLength
    {
        Long = 1,
    }
}
