// Stands in for Android.Support.V7.Widget.RecyclerView of the Xamarin Android support library
// (android.support.v7.widget.RecyclerView), with its Adapter, ViewHolder and LayoutManager: a list whose
// item views its adapter makes and binds. On its layout pass (queued on the UI loop, as a layout request
// is) it lays out every item of the adapter, in order, as its children: a view holder of the item's view
// type is taken from the recycled ones or made by OnCreateViewHolder, then bound by OnBindViewHolder. A
// data change recycles the holders (OnViewRecycled) and lays the list out again; an item change binds
// that item again. The stand-in does not scroll: every item is laid out.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    [Register("android/support/v7/widget/RecyclerView", DoNotGenerateAcw = true)]
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        readonly List<ViewHolder> attached = new List<ViewHolder>();
        readonly List<ViewHolder> recycled = new List<ViewHolder>();
        readonly HashSet<int> changedItems = new HashSet<int>();
        Adapter adapter;
        LayoutManager layoutManager;
        bool dataSetChanged;

        public RecyclerView(Context context)
            : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Adapter GetAdapter()
        {
            return adapter;
        }

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null)
            {
                this.adapter.Observers.Remove(this);
                RecycleAll();
                recycled.Clear();
            }
            this.adapter = adapter;
            if (adapter != null)
            {
                adapter.Observers.Add(this);
            }
            dataSetChanged = true;
            RequestLayoutPass();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
            dataSetChanged = true;
            RequestLayoutPass();
        }

        /// <summary>
        /// How far the list is scrolled sideways, in pixels: the stand-in does not scroll.
        /// </summary>
        public int ComputeHorizontalScrollOffset()
        {
            return 0;
        }

        internal void OnDataSetChanged()
        {
            dataSetChanged = true;
            RequestLayoutPass();
        }

        internal void OnItemChanged(int position)
        {
            changedItems.Add(position);
            RequestLayoutPass();
        }

        void RequestLayoutPass()
        {
            PostLayoutPass(LayoutItems);
        }

        /// <summary>
        /// Lays out the adapter's items: all of them after a data change, else those that changed.
        /// </summary>
        void LayoutItems()
        {
            if (adapter == null || layoutManager == null)
            {
                return;
            }
            if (dataSetChanged)
            {
                dataSetChanged = false;
                changedItems.Clear();
                RecycleAll();
                int count = adapter.ItemCount;
                for (int position = 0; position < count; position++)
                {
                    ViewHolder holder = HolderFor(position);
                    attached.Add(holder);
                    AddView(holder.ItemView);
                }
                return;
            }
            foreach (int position in changedItems.OrderBy(p => p).ToArray())
            {
                changedItems.Remove(position);
                if (position < 0 || position >= attached.Count)
                {
                    continue;
                }
                ViewHolder holder = attached[position];
                if (holder.ItemViewType == adapter.GetItemViewType(position))
                {
                    adapter.OnBindViewHolder(holder, position);
                    continue;
                }
                Recycle(holder);
                ViewHolder replacement = HolderFor(position);
                attached[position] = replacement;
                AddView(replacement.ItemView, position);
            }
        }

        /// <summary>
        /// A holder bound to the item: a recycled one of the item's view type, or a new one.
        /// </summary>
        ViewHolder HolderFor(int position)
        {
            int viewType = adapter.GetItemViewType(position);
            ViewHolder holder = recycled.FirstOrDefault(h => h.ItemViewType == viewType);
            if (holder != null)
            {
                recycled.Remove(holder);
            }
            else
            {
                holder = adapter.OnCreateViewHolder(this, viewType);
                holder.ItemViewType = viewType;
            }
            holder.Position = position;
            adapter.OnBindViewHolder(holder, position);
            return holder;
        }

        void RecycleAll()
        {
            foreach (ViewHolder holder in attached.ToArray())
            {
                Recycle(holder);
            }
            attached.Clear();
        }

        void Recycle(ViewHolder holder)
        {
            RemoveView(holder.ItemView);
            holder.Position = NoPosition;
            if (adapter != null)
            {
                adapter.OnViewRecycled(holder);
            }
            recycled.Add(holder);
        }

        /// <summary>
        /// Makes and binds the view holders of a RecyclerView's items.
        /// </summary>
        [Register("android/support/v7/widget/RecyclerView$Adapter", DoNotGenerateAcw = true)]
        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Observers = new List<RecyclerView>();

            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public virtual long GetItemId(int position)
            {
                return NoPosition;
            }

            /// <summary>
            /// A holder goes back to be used again for another item.
            /// </summary>
            public virtual void OnViewRecycled(Java.Lang.Object holder)
            {
            }

            public void NotifyDataSetChanged()
            {
                foreach (RecyclerView view in Observers.ToArray())
                {
                    view.OnDataSetChanged();
                }
            }

            public void NotifyItemChanged(int position)
            {
                foreach (RecyclerView view in Observers.ToArray())
                {
                    view.OnItemChanged(position);
                }
            }
        }

        /// <summary>
        /// An item view and what its adapter keeps of it.
        /// </summary>
        [Register("android/support/v7/widget/RecyclerView$ViewHolder", DoNotGenerateAcw = true)]
        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(Android.Views.View itemView)
            {
                if (itemView == null)
                {
                    throw new ArgumentException("itemView may not be null");
                }
                ItemView = itemView;
                Position = NoPosition;
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
                Position = NoPosition;
            }

            public Android.Views.View ItemView { get; }

            /// <summary>
            /// The position of the item the holder is bound to, or NoPosition.
            /// </summary>
            public int AdapterPosition
            {
                get { return Position; }
            }

            internal int Position { get; set; }

            internal int ItemViewType { get; set; }
        }

        /// <summary>
        /// How a RecyclerView places its items.
        /// </summary>
        [Register("android/support/v7/widget/RecyclerView$LayoutManager", DoNotGenerateAcw = true)]
        public abstract class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager()
            {
            }

            public virtual IParcelable OnSaveInstanceState()
            {
                return null;
            }

            public virtual void OnRestoreInstanceState(IParcelable state)
            {
            }
        }
    }
}
