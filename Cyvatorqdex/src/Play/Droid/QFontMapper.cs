/*
 * Maps the exact names "normal", "serif" and "monospace" to Android's built-in typefaces; any
 * other name, including a different letter case, returns null.
 */
using Android.App;
using Android.Content;
using Android.Graphics;

using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// Font Equivalent Mapper
	/// </summary>
	internal static class QFontMapper
	{
		internal static Typeface GetFontEquivalent(string name)
		{
			switch (name)
			{
				case "normal":
					return Typeface.Default;
				case "serif":
					return Typeface.Serif;
				case "monospace":
					return Typeface.Monospace;
				default:
					return null;
			}
		}
	}
}
