/*
 * Center-crops a bitmap to a width:height ratio for FFImageLoading and clips it to a rectangle
 * whose corners are rounded one by one. It can also stroke a border along the same outline.
 * Transform forwards the instance settings to the static ToRounded. ToRounded computes the crop
 * and scaled radius, paints the source through a bitmap shader, and gets the outline path from
 * RoundedRect.
 */
using Android.Graphics;
using Android.Runtime;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using System;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// Rounded transformation can currently control which corners are rounded using RoundTopLeft,RoundTopRight,RoundBottomRight,RoundBottomLeft flags
	/// <para>This same transformation that is defined in FFImageLoading cannot do this</para>
	/// </summary>
	[PreserveAttribute(AllMembers = true)]
	public class QRoundedTransformation : RoundedTransformation
	{
		/// <summary>
		/// Radii below this count as zero, which ToRounded turns into the largest radius, half the
		/// shorter side.
		/// </summary>
		const float Epsilon = 0.0001f;

		#region Properties

		/// <summary>
		/// Makes the top left corner rounded
		/// </summary>
		public bool RoundTopLeft { get; set; }

		/// <summary>
		/// Makes the top right corner rounded
		/// </summary>
		public bool RoundTopRight { get; set; }

		/// <summary>
		/// Makes the bottom left corner rounded
		/// </summary>
		public bool RoundBottomLeft { get; set; }

		/// <summary>
		/// Makes the bottom right corner rounded
		/// </summary>
		public bool RoundBottomRight { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Only the four-flag constructor sets corner flags. Every other constructor leaves them
		/// false, so all four corners stay square until the properties are set.
		/// </summary>
		public QRoundedTransformation() : base(30) { }

		/// <summary>
		/// A 1:1 crop ratio makes the output square.
		/// </summary>
		public QRoundedTransformation(double radius) : base(radius, 1d, 1d) { }

		public QRoundedTransformation(double radius, double cropWidthRatio, double cropHeightRatio) : base(radius, cropWidthRatio, cropHeightRatio, 0d, null) { }

		public QRoundedTransformation(double radius,
												bool roundTopLeft,
												bool roundTopRight,
												bool roundBottomLeft,
												bool roundBottomRight) : base(radius)
		{
			RoundTopLeft = roundTopLeft;
			RoundTopRight = roundTopRight;
			RoundBottomLeft = roundBottomLeft;
			RoundBottomRight = roundBottomRight;
		}

		public QRoundedTransformation(double radius, double cropWidthRatio, double cropHeightRatio, double borderSize, string borderHexColor)
				: base(radius, cropWidthRatio, cropHeightRatio, borderSize, borderHexColor) { }

		#endregion

		protected override Bitmap Transform(Bitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key)
		{
			return ToRounded(sourceBitmap, (float)Radius, CropWidthRatio, CropHeightRatio, BorderSize, BorderHexColor, RoundTopLeft, RoundTopRight, RoundBottomLeft, RoundBottomRight);
		}

		/// <summary>
		/// The flag parameters here run top-left, top-right, bottom-left, bottom-right. RoundedRect
		/// expects top-left, top-right, bottom-right, bottom-left, so the calls below reorder them.
		/// </summary>
		public static Bitmap ToRounded(Bitmap sourceBitmap, float rad, double cropWidthRatio,
														   double cropHeightRatio, double borderSize, string borderHexColor, bool roundTopLeft, bool roundTopRight, bool roundBottomLeft, bool roundBottomRight)
		{
			double originalWidth = sourceBitmap.Width;
			double originalHeight = sourceBitmap.Height;
			double width = originalWidth;
			double height = originalHeight;

			var toCropRation = cropWidthRatio / cropHeightRatio;
			var fromCropRation = originalWidth / originalHeight;
			// Whichever dimension is too large for the target ratio is cut. A 400x200 source with
			// a 1:1 ratio has ratio 2 > 1, so width becomes 1 * 200 / 1 = 200 and x = (400 - 200)
			// / 2 = 100, keeping the middle 200x200.
			if (fromCropRation > toCropRation)
			{
				width = cropWidthRatio * originalHeight / cropHeightRatio;
			}
			else if (fromCropRation < toCropRation)
			{
				height = cropHeightRatio * originalWidth / cropWidthRatio;
			}

			var x = (float)((originalWidth - width) / 2);
			var y = (float)((originalHeight - height) / 2);

			// A nonzero radius is scaled against an average side of 500 px: radius 30 on a 200x200
			// result gives 30 * 200 / 500 = 12 px.
			if (Math.Abs(rad) < Epsilon)
				rad = (float)(Math.Min(width, height) / 2);
			else
				rad = (float)(rad * (width + height) / 2 / 500);

			var output = Bitmap.CreateBitmap((int)width, (int)height, Bitmap.Config.Argb8888);
			using (var canvas = new Canvas(output))
			using (var paint = new Paint())
			using (var shader = new BitmapShader(sourceBitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp))
			using (var matrix = new Matrix())
			{
				if (Math.Abs(x) > Epsilon || Math.Abs(y) > Epsilon)
				{
					// Shifting the shader by the crop offset maps the kept center region to the
					// output origin. With no crop, the identity matrix is kept.
					matrix.SetTranslate(-x, -y);
					shader.SetLocalMatrix(matrix);
				}
				paint.SetShader(shader);
				paint.AntiAlias = true;
				var rect = new RectF(0, 0, (float)width, (float)height);

				var path = RoundedRect(rect.Left, rect.Top, rect.Right, rect.Bottom, rad, rad, roundTopLeft, roundTopRight, roundBottomRight, roundBottomLeft);
				canvas.DrawPath(path, paint);

				if (borderSize > 0)
				{
					// The border width is scaled the same way as the radius. The outline is inset
					// by half the stroke so the whole stroke stays inside the bitmap.
					borderSize = borderSize * (width + height) / 2 / 500;
					paint.Color = borderHexColor.ToColor();
					paint.SetStyle(Paint.Style.Stroke);
					paint.StrokeWidth = (float)borderSize;
					paint.SetShader(null);
					var halfBorder = (0d + borderSize / 2d);
					var borderRect = new RectF((float)halfBorder, (float)halfBorder, (float)(width - halfBorder), (float)(height - halfBorder));
					canvas.DrawPath(RoundedRect(borderRect.Left, borderRect.Top, borderRect.Right, borderRect.Bottom, rad, rad, roundTopLeft, roundTopRight, roundBottomRight, roundBottomLeft), paint);
				}
				return output;
			}
		}

		private static Path RoundedRect(float left, float top, float right, float bottom, float rx, float ry, bool tl, bool tr, bool br, bool bl)
		{
			Path path = new Path();
			// Radii are clamped to between 0 and half the matching side. On a 200x100 rectangle
			// with 60, ry becomes 50 while rx stays 60, which leaves 80 px of straight top and
			// bottom edge and none on the sides.
			if (rx < 0) rx = 0;
			if (ry < 0) ry = 0;
			float width = right - left;
			float height = bottom - top;
			if (rx > width / 2)
				rx = width / 2;
			if (ry > height / 2)
				ry = height / 2;
			float widthMinusCorners = width - (2 * rx);
			float heightMinusCorners = height - (2 * ry);

			// Drawing starts on the right edge just below the top-right corner and runs
			// counterclockwise with relative moves. Each rounded corner is a quadratic curve whose
			// control point is the true corner. Each square corner is two straight segments
			// through that corner.
			path.MoveTo(right, top + ry);
			if (tr)
				path.RQuadTo(0, -ry, -rx, -ry);//top-right corner
			else
			{
				path.RLineTo(0, -ry);
				path.RLineTo(-rx, 0);
			}

			path.RLineTo(-widthMinusCorners, 0);
			if (tl)
				path.RQuadTo(-rx, 0, -rx, ry); //top-left corner
			else
			{
				path.RLineTo(-rx, 0);
				path.RLineTo(0, ry);
			}

			path.RLineTo(0, heightMinusCorners);

			if (bl)
				path.RQuadTo(0, ry, rx, ry);//bottom-left corner
			else
			{
				path.RLineTo(0, ry);
				path.RLineTo(rx, 0);
			}

			path.RLineTo(widthMinusCorners, 0);
			if (br)
				path.RQuadTo(rx, 0, rx, -ry); //bottom-right corner
			else
			{
				path.RLineTo(rx, 0);
				path.RLineTo(0, -ry);
			}

			path.RLineTo(0, -heightMinusCorners);

			path.Close();

			return path;
		}
	}
}
