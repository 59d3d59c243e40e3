// Part of the stand-in for Android.App.Activity of Xamarin's Mono.Android (android.app.Activity): the
// options menu built again when the app says its items have changed.
namespace Android.App
{
    public partial class Activity
    {
        /// <summary>
        /// The options menu is built again: OnCreateOptionsMenu fills a new one.
        /// </summary>
        public virtual void InvalidateOptionsMenu()
        {
            if (!IsFinishing)
            {
                CreateOptionsMenu();
            }
        }
    }
}
