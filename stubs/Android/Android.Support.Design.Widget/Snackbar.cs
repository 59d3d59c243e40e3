// Stands in for Android.Support.Design.Widget.Snackbar of the Xamarin Android design support library
// (android.support.design.widget.Snackbar): a short message at the bottom of the screen, with an optional
// action button. Shown, its view (the message text and the action button, which the host can tap) is
// added on the UI loop to the frame that holds the given view's screen, as Android places it, and taken
// away when it is dismissed, when its time is up or when another snackbar is shown.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    [Register("android/support/design/widget/Snackbar", DoNotGenerateAcw = true)]
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;

        /// <summary>
        /// How long the short and long durations show, in milliseconds, as on Android.
        /// </summary>
        const int ShortDurationMs = 1500;
        const int LongDurationMs = 2750;
        const int LengthShort = -1;
        const int LengthLong = 0;

        /// <summary>
        /// The snackbar on screen; Android shows one at a time.
        /// </summary>
        static Snackbar current;

        readonly ViewGroup parent;
        readonly SnackbarLayout layout;
        readonly TextView messageView;
        readonly Button actionView;
        readonly List<Callback> callbacks = new List<Callback>();
        int showCount;

        Snackbar(ViewGroup parent)
        {
            this.parent = parent;
            layout = new SnackbarLayout(parent.Context);
            messageView = new TextView(parent.Context);
            actionView = new Button(parent.Context);
            actionView.Visibility = ViewStates.Gone;
            layout.AddView(messageView);
            layout.AddView(actionView);
        }

        /// <summary>
        /// The snackbar's view, a SnackbarLayout.
        /// </summary>
        public Android.Views.View View
        {
            get { return layout; }
        }

        public int Duration { get; private set; }

        /// <summary>
        /// True from Show until the snackbar is taken off the screen.
        /// </summary>
        public bool IsShown { get; private set; }

        /// <summary>
        /// A snackbar for the screen that holds the view: it goes into the screen's content frame
        /// (android:Content), else into the outermost frame layout above the view.
        /// </summary>
        public static Snackbar Make(Android.Views.View view, string text, int duration)
        {
            ViewGroup parent = FindSuitableParent(view);
            if (parent == null)
            {
                throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            }
            Snackbar snackbar = new Snackbar(parent);
            snackbar.SetText(text);
            snackbar.SetDuration(duration);
            return snackbar;
        }

        static ViewGroup FindSuitableParent(Android.Views.View view)
        {
            ViewGroup fallback = null;
            while (view != null)
            {
                if (view is FrameLayout)
                {
                    if (view.Id == Android.Resource.Id.Content)
                    {
                        return (ViewGroup) view;
                    }
                    fallback = (ViewGroup) view;
                }
                view = view.ParentGroup;
            }
            return fallback;
        }

        public Snackbar SetText(string message)
        {
            messageView.Text = message;
            return this;
        }

        public Snackbar SetDuration(int duration)
        {
            Duration = duration;
            return this;
        }

        /// <summary>
        /// The action button: tapping it calls the listener and dismisses the snackbar.
        /// </summary>
        public Snackbar SetAction(string text, Action<Android.Views.View> clickHandler)
        {
            if (string.IsNullOrEmpty(text) || clickHandler == null)
            {
                actionView.Visibility = ViewStates.Gone;
                actionView.SetOnClickListener(null);
                return this;
            }
            actionView.Visibility = ViewStates.Visible;
            actionView.Text = text;
            actionView.SetOnClickListener(new ActionClickListener(this, clickHandler));
            return this;
        }

        public Snackbar SetActionTextColor(Color color)
        {
            actionView.SetTextColor(color);
            return this;
        }

        public Snackbar AddCallback(Callback callback)
        {
            if (callback != null)
            {
                callbacks.Add(callback);
            }
            return this;
        }

        public void Show()
        {
            IsShown = true;
            int shown = ++showCount;
            Looper.MainLooper.Enqueue(() =>
            {
                if (!IsShown || shown != showCount)
                {
                    return;
                }
                if (current != null && current != this)
                {
                    current.Hide();
                }
                current = this;
                if (layout.ParentGroup == null)
                {
                    parent.AddView(layout);
                }
                foreach (Callback callback in callbacks.ToArray())
                {
                    callback.OnShown(this);
                }
                if (Duration != LengthIndefinite)
                {
                    int ms = Duration == LengthShort ? ShortDurationMs : Duration == LengthLong ? LongDurationMs : Duration;
                    Looper.MainLooper.Enqueue(() =>
                    {
                        if (shown == showCount)
                        {
                            Hide();
                        }
                    }, ms);
                }
            }, 0);
        }

        /// <summary>
        /// Takes the snackbar off the screen, on the UI loop.
        /// </summary>
        public void Dismiss()
        {
            int shown = showCount;
            Looper.MainLooper.Enqueue(() =>
            {
                if (shown == showCount)
                {
                    Hide();
                }
            }, 0);
        }

        void Hide()
        {
            if (!IsShown)
            {
                return;
            }
            IsShown = false;
            showCount++;
            if (current == this)
            {
                current = null;
            }
            if (layout.ParentGroup != null)
            {
                layout.ParentGroup.RemoveView(layout);
            }
        }

        sealed class ActionClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            readonly Snackbar snackbar;
            readonly Action<Android.Views.View> handler;

            public ActionClickListener(Snackbar snackbar, Action<Android.Views.View> handler)
            {
                this.snackbar = snackbar;
                this.handler = handler;
            }

            public void OnClick(Android.Views.View v)
            {
                handler(v);
                snackbar.Dismiss();
            }
        }

        /// <summary>
        /// The view of a snackbar: its message and its action button in a row.
        /// </summary>
        [Register("android/support/design/widget/Snackbar$SnackbarLayout", DoNotGenerateAcw = true)]
        public class SnackbarLayout : LinearLayout
        {
            public SnackbarLayout(Context context)
                : base(context)
            {
            }

            public SnackbarLayout(Context context, IAttributeSet attrs)
                : base(context, attrs)
            {
            }
        }

        /// <summary>
        /// Hears when a snackbar is shown.
        /// </summary>
        [Register("android/support/design/widget/Snackbar$Callback", DoNotGenerateAcw = true)]
        public class Callback : Java.Lang.Object
        {
            public virtual void OnShown(Snackbar sb)
            {
            }
        }
    }
}
