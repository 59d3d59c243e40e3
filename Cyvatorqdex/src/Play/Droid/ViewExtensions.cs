using System;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

using Java.Lang;
using Java.Lang.Reflect;
using Java.Util.Concurrent.Atomic;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// View extensions and helpers
	/// </summary>
	public static class ViewExtensions
	{
		private static AtomicInteger sNextGeneratedId = new AtomicInteger(1);

		/// <summary>
		/// Generates a View ID for v14+ and v17+ environments
		/// </summary>
		/// <param name="view"></param>
		/// <returns></returns>
		public static int GenerateViewIdCompat(this View view)
		{
			if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.JellyBeanMr2)
			{
				// From API 18 the platform generator is used; the fallback keeps its own counter.
				return View.GenerateViewId();
			}

			int result;
			int next;
			do
			{
				result = sNextGeneratedId.Get();
				// IDs above 0x00FFFFFF are reserved for aapt-generated resource IDs.
				next = result + 1;

				//Wrap around before reaching the reserved range
				if (next > 0x00FFFFFF)
				{
					next = 1;
				}
			}
			while (sNextGeneratedId.CompareAndSet(result, next) == false);

			return result;
		}

		/// <summary>
		/// The view's layout width; a negative MatchParent or WrapContent width is replaced by the
		/// measured width, or by the screen width before the view is measured.
		/// </summary>
		public static int GetLayoutWidth(this View view)
		{
			int width = view.LayoutParameters.Width;
			if (width < 0)
			{
				width = view.Width > 0 ? view.Width : view.Resources.DisplayMetrics.WidthPixels;
			}
			return width;
		}

		public static void ApplyBorder(this View view, QColor color, float thickness, float radius = 0.0f)
		{
			if (view != null)
			{
				// Fractional thickness is truncated, e.g. 1.9 becomes 1 pixel.
				var theThickness = (int)thickness;

				var shape = new GradientDrawable();

				// Replacing the background with a GradientDrawable drops any ripple; only its
				// colour is kept as the fill.
				var rippleDrawable = view.Background as RippleDrawable;
				if (rippleDrawable != null)
				{
					//Lollipop RippleDrawable Color is a property of constant state
					var constantState = rippleDrawable.GetConstantState();

					try
					{
						// Reads the hidden mColor field by reflection; if it is missing or renamed
						// the border is skipped.
						var mColor = constantState.Class.GetDeclaredField("mColor");
						mColor.Accessible = true;

						var androidColor = ((Android.Content.Res.ColorStateList)mColor.Get(constantState)).DefaultColor;
						// Rebuilds the colour from its components, preserving its alpha.
						var colorWithAlpha = Android.Graphics.Color.Argb(Android.Graphics.Color.GetAlphaComponent(androidColor), 
																		 Android.Graphics.Color.GetRedComponent(androidColor), 
																		 Android.Graphics.Color.GetGreenComponent(androidColor), 
																		 Android.Graphics.Color.GetBlueComponent(androidColor));

						shape.SetColor(colorWithAlpha);
					}
					catch (Java.Lang.Exception ex)
					{
						QLog.LogException("ViewExtensions", ex, QLogLevel.Error);
						return; //Perhaps its safer to bail?
					}
				}
				else
				{
					var colorDrawable = view.Background as ColorDrawable;
					if (colorDrawable != null)
					{
						shape.SetColor(colorDrawable.Color);
					}
					else
					{
						//No color, use transparent
						shape.SetColor(QColor.Transparent.ToColor());
					}
				}

				shape.SetStroke(theThickness, color.ToColor());
				shape.SetCornerRadius(radius);
				view.Background = shape;
			}
		}
	}
}
