using Android.Content;
using Android.Views;
using Android.Util;

using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid.Views {
	/// <summary>
	/// An interface to allow views to be notified of width changes imposed
	/// by a parent view.
	/// </summary>
	public interface IQNotifyWidthChanged {
        /// <summary>
        /// Called when a parent imposes a new width; newWidth is the width the child is given.
        /// </summary>
        void WidthChanged(int newWidth);
	}

	/// <summary>
	/// The QView interface
	/// </summary>
	public interface IQViewGroupAndroid : IQViewGroup {
		/// <summary>
		/// This method is called when the width a child element is displayed at changes
		/// to recompute sizes.
		/// </summary>
		void UpdateChildrenWidths();
	}
}
