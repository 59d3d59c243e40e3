/*
 * Converts QTextAlignment values into Android's TextAlignment and GravityFlags. For text
 * alignment, Left and Right become ViewStart and ViewEnd, which follow the layout direction; for
 * gravity they stay absolute Left and Right.
 */
using System;

using Android.Views;
using Android.Widget;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// TextAlignment extensions and helpers
	/// </summary>
	public static class QTextAlignmentExtensions
	{
		/// <summary>
		/// Convert QTextAlignment to native TextAlignment
		/// </summary>
		public static TextAlignment ToTextAlignment(this QTextAlignment textAlignment)
		{
			switch (textAlignment)
			{
				case QTextAlignment.Center:
					return TextAlignment.Center;

				case QTextAlignment.Left:
					return TextAlignment.ViewStart;

				case QTextAlignment.Right:
					return TextAlignment.ViewEnd;

				case QTextAlignment.Justify:
					// Justify maps to TextAlignment.Gravity, so the view's gravity setting decides
					// the alignment.
					return TextAlignment.Gravity;

				default: 
					return TextAlignment.Inherit;
			}
		}

		/// <summary>
		/// Convert QTextAlignment to native GravityFlags
		/// </summary>
		public static GravityFlags ToGravity(this QTextAlignment textAlignment)
		{
			switch (textAlignment)
			{
				case QTextAlignment.Center:
					return GravityFlags.Center;

				case QTextAlignment.Left:
					return GravityFlags.Left;

				case QTextAlignment.Right:
					return GravityFlags.Right;

				case QTextAlignment.Justify:
					// Justify, like any unlisted value, falls back to Left here, while
					// ToTextAlignment returns Inherit for unlisted values.
					return GravityFlags.Left;

				default: 
					return GravityFlags.Left;
			}
		}

	}

}
