/*
 * Shows one image full-screen in a fragment: OnCreateView builds a small HTML page that draws the
 * named image as a centred, contain-sized background and hands it to a WebView, whose built-in
 * pinch zoom does the scaling. The image name travels through the fragment's arguments bundle,
 * written by Instance and read back in OnCreateView. A nested ImageView subclass keeps its own
 * zoom and pan state in one Matrix. Layout, touch gestures and zoom calls all post changes onto
 * that matrix, and Cutting then clamps it so the picture stays against the container edges.
 * OnDestroy disposes whichever views exist and clears their fields.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Cyvator.qdex.Play.Droid.Views
{
	public class QImageModalFragment : Fragment
	{
		/// <summary>
		/// Bundle key written by Instance and read by GetImageName; both must use the same key.
		/// </summary>
		private static readonly string ARG_KEY_STRING_IMAGE_NAME = "arg_key_string_image_name";

		ScalablePannableImageView image;
		WebView webView;

		const string RESOURCE_SCHEME = "resource:";

		#region Interface

		/// <summary>
		/// Android recreates fragments through the public parameterless constructor and restores
		/// Arguments, so the image name is kept in the bundle rather than in a field.
		/// </summary>
		public static QImageModalFragment Instance(string imageName)
		{
			QImageModalFragment newInstance = new QImageModalFragment();

			Bundle argsBundle = new Bundle();
			argsBundle.PutString(QImageModalFragment.ARG_KEY_STRING_IMAGE_NAME, imageName);

			newInstance.Arguments = argsBundle;

			return newInstance;
		}

		public QImageModalFragment()
		{
		}

		#endregion

		public override View OnCreateView(LayoutInflater Inflater, ViewGroup Container, Bundle SavedInstanceState)
		{
			string imageName = this.GetImageName();
			string fileName = System.IO.Path.GetFileName(imageName);
			string baseUrl;

			// A resource: name is the app's drawable of that file name, found by its lower-case
			// name as QImageView finds it; a page reaches the drawables under android_res.
			if (imageName.StartsWith(RESOURCE_SCHEME))
			{
				baseUrl = "file:///android_res/drawable/";
				fileName = fileName.ToLower();
			}
			else
			{
				// Keeps the directory part with its trailing slash: "photos/a.png" gives fileName
				// "a.png" and baseUrl "photos/", against which the page's relative url() is
				// resolved.
				baseUrl = imageName.Substring(0, imageName.Length - fileName.Length);
			}

			// background-size contain scales the whole image to fit the page while keeping its
			// aspect ratio; the centre position and no-repeat leave it as one copy in the middle.
			string html = "<html><head><style>body {background:url(\"" + fileName + "\") no-repeat center center fixed; -webkit-background-size:contain; background-size:contain;}</style></head><body/></html>";

			webView = new WebView(QAndroidContext.CurrentContext);
			webView.LoadDataWithBaseURL(baseUrl, html, "text/html", "utf-8", "");

			// Built-in zoom turns on pinch zooming, and DisplayZoomControls false hides the
			// on-screen zoom buttons; the wide viewport with overview mode starts the page zoomed
			// out to fit its width.
			webView.Settings.BuiltInZoomControls = true;
			webView.Settings.UseWideViewPort = true;
			webView.Settings.LoadWithOverviewMode = true;
			webView.Settings.DisplayZoomControls = false;

			return webView;
		}

		/// <summary>
		/// Views are disposed and their fields nulled before the base call, so a later OnDestroy
		/// finds nothing left to dispose.
		/// </summary>
		public override void OnDestroy()
		{
			if (image != null)
			{
				image.Dispose();
				image = null;
			}

			if (webView != null)
			{
				webView.Dispose();
				webView = null;
			}

			base.OnDestroy();
		}

		private string GetImageName()
		{
			return this.Arguments.GetString(QImageModalFragment.ARG_KEY_STRING_IMAGE_NAME);
		}

		/// <summary>
		/// ImageView drawn through a Matrix, zoomable by pinch and movable by drag, with the
		/// absolute scale kept between minScale and maxScale; it registers itself as its own touch
		/// listener.
		/// </summary>
		private class ScalablePannableImageView : QImageView, Android.Views.View.IOnTouchListener
		{
			private float maxScale = 2.0f;
			private float minScale = 0.5f;

			/// <summary>
			/// Every scale and translation is posted onto this matrix; Scale, TranslateX and
			/// TranslateY read their values back from it.
			/// </summary>
			private Matrix currentMatrix;
			private int containerWidth;
			private int containerHeight;

			private int intrinsicWidth;
			private int intrinsicHeight;
			private float currentScale;
			private float previousDistance;
			private int previousMoveX;
			private int previousMoveY;
			/// <summary>
			/// Set by a two-finger press and cleared only when the last finger lifts; while it is
			/// set, single-finger moves do not pan.
			/// </summary>
			private bool isScaling;

			/// <summary>
			/// Reused buffer for GetValue, so reading the matrix allocates nothing.
			/// </summary>
			private float[] matrixValues = new float[9];

			/// <summary>
			/// Set by Initialize and cleared by the first SetFrame after it, so the centring
			/// offsets are applied once per image.
			/// </summary>
			private bool isInitializing;

			public ScalablePannableImageView(string imageSource) : base(imageSource, null)
			{
				this.Initialize();
			}

			public override void SetImageBitmap(Bitmap Bmap)
			{
				base.SetImageBitmap(Bmap);

				this.Initialize();
			}

			public override void SetImageResource(int ResId)
			{
				base.SetImageResource(ResId);

				this.Initialize();
			}

			/// <summary>
			/// Runs again on every new bitmap or resource so the intrinsic size is refreshed; the
			/// new matrix throws away any earlier zoom and pan. The Matrix scale type is what makes
			/// ImageMatrix control drawing. The touch listener is registered only when a drawable
			/// exists, so a view without an image gets no gestures.
			/// </summary>
			private void Initialize()
			{
				isInitializing = true;

				this.SetScaleType(ScaleType.Matrix);
				currentMatrix = new Matrix();

				if (this.Drawable != null)
				{
					intrinsicWidth = this.Drawable.IntrinsicWidth;
					intrinsicHeight = this.Drawable.IntrinsicHeight;
					this.SetOnTouchListener(this);
				}
			}

			protected override void Dispose(bool Disposing)
			{
				if (this.Drawable != null)
				{
					this.Drawable.Dispose();
					this.SetImageDrawable(null);
					this.SetOnTouchListener(null);
				}

				currentMatrix = null;

				base.Dispose(Disposing);
			}

			/// <summary>
			/// Runs on each layout pass; it records the container size and posts onto the same
			/// matrix, which carries over between passes.
			/// </summary>
			protected override bool SetFrame(int l, int t, int r, int b)
			{
				containerWidth = r - l;
				containerHeight = b - t;

				int width = r - l;
				currentScale = (float)width / (float)intrinsicWidth;
				currentScale = 1;

				int transY = 0;
				int transX = 0;

				if (currentScale * intrinsicHeight > containerHeight)
				{
					currentScale = (float)containerHeight / (float)intrinsicHeight;
					currentScale = 1;
					currentMatrix.PostScale(currentScale, currentScale);
					transX = (r - containerWidth) / 2;
				}
				else
				{
					currentMatrix.PostScale(currentScale, currentScale);
					transY = (b - containerHeight) / 2;
				}

				currentMatrix.PostTranslate(transX, transY);
				this.ImageMatrix = currentMatrix;

				// With a factor of 1 at the container centre, every translation in ZoomTo works
				// out to zero, so this call only reapplies the matrix (unless the scale is already
				// below minScale) before Cutting clamps it.
				this.ZoomTo(currentScale, containerWidth / 2, containerHeight / 2);
				this.Cutting();

				if (isInitializing)
				{
					// Example: an image 2000 wide in a container 1000 wide is shifted by -500,
					// which brings its middle into view.
					if (intrinsicWidth >= containerWidth)
					{
						currentMatrix.PostTranslate((-(intrinsicWidth - containerWidth) / 2), 0);
					}
					if (intrinsicHeight >= containerHeight)
					{
						currentMatrix.PostTranslate(0, (-(intrinsicHeight - containerHeight) / 2));
					}

					this.ImageMatrix = currentMatrix;

					isInitializing = false;
				}

				return base.SetFrame(l, t, r, b);
			}

			/// <summary>
			/// Android's Matrix.GetValues fills nine values row by row: index 0 is the X scale, 2
			/// the X translation and 5 the Y translation. Scale reads only the X scale; every
			/// PostScale here is uniform, so X and Y stay equal.
			/// </summary>
			private float GetValue(Matrix MatrixArg, int WhichValue)
			{
				MatrixArg.GetValues(matrixValues);
				return matrixValues[WhichValue];
			}

			public float Scale
			{
				get
				{
					return this.GetValue(currentMatrix, 0);
				}
			}

			public float TranslateX
			{
				get
				{
					return this.GetValue(currentMatrix, 2);
				}
			}

			public float TranslateY
			{
				get
				{
					return this.GetValue(currentMatrix, 5);
				}
			}

			/// <summary>
			/// Toggles between the two limits. If the scale is more than 0.1 above minScale, it
			/// zooms out to minScale (1.0 gives factor 0.5); otherwise it zooms in to maxScale (0.5
			/// gives factor 4, landing on 2.0).
			/// </summary>
			public void MaxZoomTo(int XArg, int YArg)
			{
				float scale;
				if (minScale != this.Scale && (this.Scale - minScale) > 0.1f)
				{
					scale = minScale / this.Scale;
					this.ZoomTo(scale, XArg, YArg);
				}
				else
				{
					scale = maxScale / this.Scale;
					this.ZoomTo(scale, XArg, YArg);
				}
				return;
			}

			/// <summary>
			/// ScaleArg is relative to the current scale. A factor that would take the scale below
			/// minScale is refused.
			/// </summary>
			public void ZoomTo(float ScaleArg, int XArg, int YArg)
			{
				if (this.Scale * ScaleArg < minScale)
				{
					return;
				}
				// Growth past maxScale is refused: scale 1.8 with factor 1.2 would give 2.16, so
				// the call does nothing.
				if (ScaleArg >= 1 && (this.Scale * ScaleArg) > maxScale)
				{
					return;
				}
				currentMatrix.PostScale(ScaleArg, ScaleArg);
				// PostScale scales about the origin, which moves the container centre outward;
				// this step moves it back. Example: width 1000 and factor 1.1 give a shift of -50.
				currentMatrix.PostTranslate(-(containerWidth * ScaleArg - containerWidth) / 2, -(containerHeight * ScaleArg - containerHeight) / 2);
				// Moves the point (XArg, YArg) toward the centre by its scaled offset from it.
				currentMatrix.PostTranslate(-(XArg - containerWidth / 2) * ScaleArg, 0);
				currentMatrix.PostTranslate(0, -(YArg - containerHeight / 2) * ScaleArg);
				this.ImageMatrix = currentMatrix;
			}

			/// <summary>
			/// Clamps the translation so no gap shows between the image and the container edges,
			/// then centres any dimension that is smaller than the container. Example: container
			/// 1000, image 1500 wide, TranslateX -700 is below -500, so the image is moved +200 to
			/// -500.
			/// </summary>
			public void Cutting()
			{
				int width = (int)(intrinsicWidth * this.Scale);
				int height = (int)(intrinsicHeight * this.Scale);

				if (this.TranslateX < -(width - containerWidth))
				{
					currentMatrix.PostTranslate(-(this.TranslateX + width - containerWidth), 0);
				}
				if (this.TranslateX > 0)
				{
					currentMatrix.PostTranslate(-this.TranslateX, 0);
				}
				if (this.TranslateY < -(height - containerHeight))
				{
					currentMatrix.PostTranslate(0, -(this.TranslateY + height - containerHeight));
				}
				if (this.TranslateY > 0)
				{
					currentMatrix.PostTranslate(0, -this.TranslateY);
				}

				// Example: an image 600 wide with TranslateX 0 is first moved to 400 by the
				// right-edge rule, back to 0 by the left-edge rule, and then to 200, i.e. (1000 -
				// 600) / 2.
				if (width < containerWidth)
				{
					currentMatrix.PostTranslate((containerWidth - width) / 2, 0);
				}
				if (height < containerHeight)
				{
					currentMatrix.PostTranslate(0, (containerHeight - height) / 2);
				}

				this.ImageMatrix = currentMatrix;
			}

			private float Distance(float X0, float X1, float Y0, float Y1)
			{
				float x = X0 - X1;
				float y = Y0 - Y1;
				return (float)Math.Sqrt(x * x + y * y);
			}

			/// <summary>
			/// The pinch change is divided by this diagonal, so the zoom speed does not depend on
			/// the screen size.
			/// </summary>
			private float DisplayDiagonal()
			{
				return (float)Math.Sqrt(containerWidth * containerWidth + containerHeight * containerHeight);
			}
			public override bool OnTouchEvent(MotionEvent e)
			{
				float value = 0;
				int pointCount = e.PointerCount;

				int diffX = 0, diffY = 0;

				switch (e.Action)
				{
					case MotionEventActions.Down:
					case MotionEventActions.PointerDown:
					case MotionEventActions.Pointer2Down:
						//Start scaling or moving
						if (pointCount >= 2)
						{
							//Scale
							float distance = this.Distance(e.GetX(0), e.GetX(1), e.GetY(0), e.GetY(1));
							previousDistance = distance;
							isScaling = true;
						}
						else
						{
							if (!isScaling)
							{
								//Move
								previousMoveX = (int)e.GetX();
								previousMoveY = (int)e.GetY();
							}
						}
						break;

					case MotionEventActions.Move:
						if (pointCount >= 2 && isScaling)
						{
							//Scale
							float distance = this.Distance(e.GetX(0), e.GetX(1), e.GetY(0), e.GetY(1));
							// Example: with a diagonal of 1000, fingers spreading by 50 give 0.05,
							// then 1.05, which squares to a factor of about 1.1025. Closing the
							// fingers gives a factor below 1.
							value = (distance - previousDistance) / this.DisplayDiagonal();
							previousDistance = distance;
							value++;

							value *= value;

							this.ZoomTo(value, containerWidth / 2, containerHeight / 2);
							this.Cutting();
						}
						else
						{
							if (!isScaling)
							{
								//Move
								diffX = previousMoveX - (int)e.GetX();
								diffY = previousMoveY - (int)e.GetY();
								previousMoveX = (int)e.GetX();
								previousMoveY = (int)e.GetY();
								currentMatrix.PostTranslate(-diffX, -diffY);
								this.Cutting();
							}
						}
						break;

					case MotionEventActions.Up:
					case MotionEventActions.PointerUp:
					case MotionEventActions.Pointer2Up:
						// PointerCount still includes the finger being lifted, so lifting one of
						// two fingers leaves isScaling set; only the final lift clears it.
						if (pointCount <= 1)
						{
							isScaling = false;
						}
						break;

					case MotionEventActions.Cancel:
						break;

					case MotionEventActions.Outside:
						break;

					default:
						break;
				}
				// Every event is consumed, so parent views never receive these touches.
				return true;
			}

			/// <summary>
			/// Forwards listener callbacks to the same gesture handling as OnTouchEvent.
			/// </summary>
			public bool OnTouch(Android.Views.View v, MotionEvent e)
			{
				return OnTouchEvent(e);
			}
		}
	}
}
