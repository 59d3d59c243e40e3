// Stands in for Android.Support.V7.Widget.LinearLayoutManager of the Xamarin Android support library
// (android.support.v7.widget.LinearLayoutManager): places a RecyclerView's items in a row or a column. Its
// saved state is the item the list is scrolled to, which in the stand-in (that does not scroll) stays
// the one it was restored to, at first the first item.
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Support.V7.Widget
{
    [Register("android/support/v7/widget/LinearLayoutManager", DoNotGenerateAcw = true)]
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        /// <summary>
        /// A column, Android's default (LinearLayoutManager.VERTICAL).
        /// </summary>
        const int Vertical = 1;

        int anchorPosition;

        public LinearLayoutManager(Context context)
            : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        internal int Orientation { get; }

        internal bool ReverseLayout { get; }

        public override IParcelable OnSaveInstanceState()
        {
            return new SavedState(anchorPosition);
        }

        public override void OnRestoreInstanceState(IParcelable state)
        {
            SavedState saved = state as SavedState;
            if (saved != null)
            {
                anchorPosition = saved.AnchorPosition;
            }
        }

        [Register("android/support/v7/widget/LinearLayoutManager$SavedState", DoNotGenerateAcw = true)]
        sealed class SavedState : Java.Lang.Object, IParcelable
        {
            public SavedState(int anchorPosition)
            {
                AnchorPosition = anchorPosition;
            }

            public int AnchorPosition { get; }
        }
    }
}
