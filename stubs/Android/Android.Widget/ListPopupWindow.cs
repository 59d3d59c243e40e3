// Stands in for Android.Widget.ListPopupWindow of Xamarin's Mono.Android (android.widget.ListPopupWindow):
// a popup that shows an adapter's rows below an anchor view. Showing it makes each row through the
// adapter's GetView into its list, which the host prints and whose buttons it presses; it is a
// PopupWindow while shown.
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/ListPopupWindow", DoNotGenerateAcw = true)]
    public class ListPopupWindow : Java.Lang.Object
    {
        readonly Context context;
        readonly PopupWindow popup = new PopupWindow();
        IListAdapter adapter;
        LinearLayout list;

        public ListPopupWindow(Context context)
        {
            this.context = context;
            popup.Dismissed += (sender, e) =>
            {
                EventHandler handler = DismissEvent;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            };
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool Modal { get; set; }

        public View AnchorView { get; set; }

        public bool IsShowing
        {
            get { return popup.IsShowing; }
        }

        /// <summary>
        /// The popup window that shows the list.
        /// </summary>
        internal PopupWindow Popup
        {
            get { return popup; }
        }

        public event EventHandler DismissEvent;

        public void SetAdapter(IListAdapter adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Shows the rows below the anchor view; shown again, the rows are made afresh, reusing the
        /// views made before as Android's list does.
        /// </summary>
        public void Show()
        {
            if (list == null)
            {
                list = new LinearLayout(context);
                list.Orientation = Orientation.Vertical;
            }
            View[] previous = new View[list.ChildCount];
            for (int i = 0; i < previous.Length; i++)
            {
                previous[i] = list.GetChildAt(i);
            }
            list.RemoveAllViews();
            int count = adapter != null ? adapter.Count : 0;
            for (int position = 0; position < count; position++)
            {
                View row = adapter.GetView(position, position < previous.Length ? previous[position] : null, list);
                if (row != null)
                {
                    list.AddView(row);
                }
            }
            popup.Width = Width;
            popup.Height = Height;
            popup.Focusable = Modal;
            popup.ContentView = list;
            if (!popup.IsShowing)
            {
                int[] location = new int[2];
                if (AnchorView != null)
                {
                    AnchorView.GetLocationInWindow(location);
                    location[1] += AnchorView.Height;
                }
                popup.ShowAtLocation(AnchorView, GravityFlags.Top | GravityFlags.Left, location[0], location[1]);
            }
        }

        public void Dismiss()
        {
            popup.Dismiss();
        }
    }
}
