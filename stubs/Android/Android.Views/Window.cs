// Stands in for Android.Views.Window of Xamarin's Mono.Android (android.view.Window): the top-level view
// tree of an activity or dialog. Its decor view holds the content frame (android.R.id.content) that
// SetContentView fills; the host prints a screen from the decor view down.
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace Android.Views
{
    [Register("android/view/Window", DoNotGenerateAcw = true)]
    public class Window : Java.Lang.Object
    {
        readonly FrameLayout decorView;
        readonly FrameLayout contentParent;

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
