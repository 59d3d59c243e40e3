// Stands in for Android.Views.Window of Xamarin's Mono.Android (android.view.Window): the top-level view
// tree of an activity or dialog. Its decor view holds the content frame (android.R.id.content) that
// SetContentView fills; the host prints a screen from the decor view down. Its attributes, flags,
// gravity, title and colours are kept, and draw nothing.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;

namespace Android.Views
{
    [Register("android/view/Window", DoNotGenerateAcw = true)]
    public class Window : Java.Lang.Object
    {
        readonly FrameLayout decorView;
        readonly FrameLayout contentParent;
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

        internal Window(Context context)
        {
            Context = context;
            decorView = new FrameLayout(context);
            contentParent = new FrameLayout(context);
            contentParent.Id = Android.Resource.Id.Content;
            decorView.AddView(contentParent);
        }

        public Context Context { get; }

        public View DecorView
        {
            get { return decorView; }
        }

        /// <summary>
        /// The window's layout parameters; setting them keeps the ones given.
        /// </summary>
        public WindowManagerLayoutParams Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        /// <summary>
        /// The title set with SetTitle, or null.
        /// </summary>
        internal string Title { get; private set; }

        /// <summary>
        /// The colour set with SetStatusBarColor, if any.
        /// </summary>
        internal Color? StatusBarColor { get; private set; }

        /// <summary>
        /// The drawable set with SetBackgroundDrawable, or null.
        /// </summary>
        internal Drawable BackgroundDrawable { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            attributes.Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            attributes.Flags &= ~flags;
        }

        public void SetGravity(GravityFlags gravity)
        {
            attributes.Gravity = gravity;
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
            BackgroundDrawable = drawable;
        }

        public virtual void SetContentView(View view)
        {
            contentParent.RemoveAllViews();
            if (view != null)
            {
                contentParent.AddView(view);
            }
        }

        public virtual void SetContentView(int layoutResID)
        {
            contentParent.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, contentParent, true);
        }

        public View FindViewById(int id)
        {
            return decorView.FindViewById(id);
        }

        /// <summary>
        /// The view set with SetContentView, or null.
        /// </summary>
        internal View ContentView
        {
            get { return contentParent.GetChildAt(0); }
        }
    }
}
