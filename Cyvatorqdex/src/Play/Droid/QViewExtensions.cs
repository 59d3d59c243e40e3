/*
 * Extension methods that set the visibility of an IQView's underlying Android View, doing nothing
 * when the native view is not a View, and convert margins from dip to pixels.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Views;

namespace Cyvator.qdex.Play.Droid
{
	public static class QViewExtensions
	{
		public static void Show (this IQView v)
		{
			var uiView = v.NativeView as View;
			if (uiView == null) return;
			
			uiView.Visibility = ViewStates.Visible;
		}
		
		public static void Hide (this IQView v)
		{
			var uiView = v.NativeView as View;
			if (uiView == null)
				return;
			
			uiView.Visibility = ViewStates.Invisible;
		}
		
		public static void Collapse (this IQView v)
		{
			var uiView = v.NativeView as View;
			if (uiView == null)
				return;
			
			// Gone, unlike Hide's Invisible, also frees the space the view took up in layout.
			uiView.Visibility = ViewStates.Gone;
		}
		
		public static float MarginDipToPx (this IQView v, float dip)
		{
			var px = TypedValue.ApplyDimension (ComplexUnitType.Dip, dip, QAndroidContext.CurrentContext.Resources.DisplayMetrics);
			
			if (QAndroidDevice.Instance.IsTablet)
				return px;
			
			// On non-tablets the result is halved: 16 dip at density 2.0 gives 32 px, returned as
			// 16.
			return px * 0.50f;
		}
	}
}
