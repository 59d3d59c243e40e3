using System;

using Android.Graphics;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// Color extensions and helpers.
	/// </summary>
	public static class QColorExtensions
	{
		/// <summary>
		/// Convert QColor to native color.
		/// </summary>
		public static Android.Graphics.Color ToColor(this QColor color)
		{
			// QColor's integer form is taken as packed ARGB, the layout Android's Color expects.
			return new Color((int)color);
		}

		/// <summary>
		/// Gets ARGB value for use when serializing.
		/// </summary>
		public static int ToArgb(this QColor color)
		{
			return (int)color;
		}
	}
}
