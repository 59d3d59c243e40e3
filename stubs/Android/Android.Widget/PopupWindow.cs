// Stands in for Android.Widget.PopupWindow of Xamarin's Mono.Android (android.widget.PopupWindow): a
// floating window that shows a content view at a place on screen. Shown, its content sits in a decor
// frame whose layout parameters are the window's (WindowManagerLayoutParams), as on Android; the host
// lists the shown popups (Showing) and prints them. It draws and animates nothing.
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/PopupWindow", DoNotGenerateAcw = true)]
    public class PopupWindow : Java.Lang.Object
    {
        static readonly List<PopupWindow> showing = new List<PopupWindow>();

        FrameLayout decorView;

        public PopupWindow()
        {
        }

        protected PopupWindow(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The popups on screen, in the order they were shown.
        /// </summary>
        internal static IList<PopupWindow> Showing
        {
            get
            {
                lock (showing)
                {
                    return new List<PopupWindow>(showing);
                }
            }
        }

        public View ContentView { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public float Elevation { get; set; }

        public bool Focusable { get; set; }

        public bool OutsideTouchable { get; set; }

        public int AnimationStyle { get; set; }

        public bool IsShowing { get; private set; }

        /// <summary>
        /// The drawable set with SetBackgroundDrawable, or null.
        /// </summary>
        internal Drawable Background { get; private set; }

        /// <summary>
        /// The frame that holds the content while the popup is shown.
        /// </summary>
        internal View DecorView
        {
            get { return decorView; }
        }

        /// <summary>
        /// Raised when the popup is dismissed (ListPopupWindow passes it on as its DismissEvent).
        /// </summary>
        internal event EventHandler Dismissed;

        public void SetBackgroundDrawable(Drawable background)
        {
            Background = background;
        }

        /// <summary>
        /// Shows the content at x, y placed by the gravity in the window of the parent view; a popup
        /// already shown, or one without content, stays as it is.
        /// </summary>
        public virtual void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            if (IsShowing || ContentView == null)
            {
                return;
            }
            WindowManagerLayoutParams layout = new WindowManagerLayoutParams();
            layout.Width = Width;
            layout.Height = Height;
            layout.Gravity = gravity;
            layout.X = x;
            layout.Y = y;
            decorView = new FrameLayout(ContentView.Context);
            decorView.LayoutParameters = layout;
            decorView.AddView(ContentView, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            IsShowing = true;
            lock (showing)
            {
                showing.Add(this);
            }
        }

        /// <summary>
        /// Moves and resizes the shown popup; a size below 0 keeps the current one.
        /// </summary>
        public void Update(int x, int y, int width, int height, bool force)
        {
            if (width >= 0)
            {
                Width = width;
            }
            if (height >= 0)
            {
                Height = height;
            }
            if (!IsShowing)
            {
                return;
            }
            WindowManagerLayoutParams layout = (WindowManagerLayoutParams) decorView.LayoutParameters;
            layout.X = x;
            layout.Y = y;
            layout.Width = Width;
            layout.Height = Height;
        }

        /// <summary>
        /// Takes the popup off the screen and raises DismissEvent.
        /// </summary>
        public virtual void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            lock (showing)
            {
                showing.Remove(this);
            }
            decorView.RemoveView(ContentView);
            decorView = null;
            EventHandler handler = Dismissed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
