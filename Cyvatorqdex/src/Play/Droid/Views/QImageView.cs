/*
 * Loads an image named by a source string into an Android ImageView and draws it, including
 * animated GIFs. Sources are tried in order: a drawable resource in the app package matched by
 * file name, then a local file URI, then a web URL served from an image client's cache.
 * UpdateImage decodes on the thread pool. Decoding reads the bounds first, then picks a
 * power-of-two sample size from the layout width, and hands the bitmap or GIF movie to the UI
 * thread. An uncached URL shows a placeholder and asks the client to fetch it; the client's
 * OnImageSourceDetermined event then reloads the view. The previous drawable and movie are kept
 * until the new image is applied.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.Utilities;
using Cyvator.qdex.Core.Views;
using Unity;

namespace Cyvator.qdex.Play.Droid.Views
{
    public class QImageView : ImageView
    {
        /// <summary>
        /// Any negative required width makes GetComputedInSampleSize size the image against the
        /// device screen instead of the layout.
        /// </summary>
        public static readonly int INTRINSIC_SIZE_WIDTH_REQUESTED_SIZE = -1;
        /// <summary>
        /// Passed to GetIdentifier so only drawable resources can match an image source name.
        /// </summary>
        private static readonly string RESOURCE_TYPE_NAME_FOR_DRAWABLE = "drawable";
        /// <summary>
        /// Shared Paint used only when the view is switched to a software layer for GIF rendering.
        /// </summary>
        private static readonly Paint defaultPaint = new Paint();

        /// <summary>
        /// The source being shown; HandleImageSourceDetermined compares it with the event's source
        /// to drop results for an older request.
        /// </summary>
        private string imageSource;
        private string alternateText;
        private IQFile file;
        private IQImageClient imageClient;
        private Action<string, IQImageClientResponse<string>> imageClientCompletionHandler;
        /// <summary>
        /// Cleared while decoding one of the three default images; ValidateAndSetBitmap then uses a
        /// fixed-height, bordered CenterInside layout instead of FitCenter.
        /// </summary>
        private bool enableUpsampling;
        /// <summary>
        /// When non-null, OnMeasure and OnDraw take their GIF paths instead of the normal ImageView
        /// behaviour.
        /// </summary>
        private Android.Graphics.Movie gifMovie;
        /// <summary>
        /// Uptime in milliseconds of the first GIF frame drawn; 0 means animation has not started,
        /// and InitializeFields resets it.
        /// </summary>
        private long startTime;
        /// <summary>
        /// For a GIF, the size reported by OnMeasure; for a bitmap, overwritten with the bitmap's
        /// size.
        /// </summary>
        private float scaledWidth;
        private float scaledHeight;
        /// <summary>
        /// Canvas scale for GIF frames. Example: a 200x100 GIF with layout width 400 gives
        /// scaledWidth 400, scaledHeight 200 and both scales 2.0.
        /// </summary>
        private float widthScale;
        private float heightScale;
        /// <summary>
        /// Holds the replaced drawable and movie until a new image is on screen, so the view never
        /// shows a disposed image.
        /// </summary>
        private Drawable previousBitmap;
        private Android.Graphics.Movie previousGifMovie;
        /// <summary>
        /// Set only in Dispose(true); every load and apply step checks it and returns early once
        /// set.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Serializes the background work queued by UpdateImage so two loads never change the
        /// fields at once.
        /// </summary>
        private readonly object updateImageLock = new object();
        /// <summary>
        /// Bumped on every UpdateImage call. Example: three quick calls yield generations 1, 2 and
        /// 3; the tasks for 1 and 2 see 3 and return, so only the last request loads.
        /// </summary>
        private int updateImageGeneration;

        /// <summary>
        /// Raised on the UI thread after a bitmap is applied; applying a GIF movie does not raise
        /// it.
        /// </summary>
        public event EventHandler OnImageLoaded;

        /// <summary>
        /// SetWillNotDraw(false) makes sure OnDraw runs, which the GIF path needs to draw frames.
        /// The constructor also subscribes to the image client so finished downloads reload the
        /// view.
        /// </summary>
        public QImageView(string imgSrc, string altTxt)
            : base(QAndroidContext.CurrentContext)
        {
            this.SetWillNotDraw(false);
            InitializeFields(imgSrc, altTxt);
            InitializeCaching();
            this.enableUpsampling = true;
        }

        /// <summary>
        /// Constructor for wrapping an existing Java object; it sets no source, image client or
        /// event subscription.
        /// </summary>
        public QImageView(IntPtr intPtr, Android.Runtime.JniHandleOwnership jniHandleOwnership)
            : base(intPtr, jniHandleOwnership)
        {
        }

        private void InitializeFields(string imgSrc, string altTxt)
        {
            this.imageSource = imgSrc;
            this.alternateText = altTxt;
            this.scaledWidth = 0.0f;
            this.scaledHeight = 0.0f;
            this.widthScale = 0.0f;
            this.heightScale = 0.0f;
            this.gifMovie = null;
            this.startTime = 0L;
        }

        private void InitializeCaching()
        {
            this.imageClient = QContext.Container.Resolve<IQImageClient>();
            this.imageClient.OnImageSourceDetermined += HandleImageSourceDetermined;
        }

        /// <summary>
        /// Returns the layout width, which can be negative for Android's MatchParent or WrapContent
        /// values. With no layout parameters it logs, installs zero-width WrapContent parameters
        /// and returns 0; SetImage treats 0 as "do not load".
        /// </summary>
        public int GetWidth()
        {
            if (this.LayoutParameters != null)
            {
                return this.LayoutParameters.Width;
            }

            QLog.DebugException(this, new QException("The display width is not available for image source " + this.imageSource + "."));
            LayoutParameters = new ViewGroup.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
            return 0;
        }

        /// <summary>
        /// Example: layout width 300 returns 300; a negative layout width on a view measured at 720
        /// returns 720; a negative width on an unmeasured view returns the fallback.
        /// </summary>
        private int GetLayoutWidthOr(int fallbackWidth)
        {
            int width = this.GetWidth();
            return width >= 0 ? width : (this.Width > 0 ? this.Width : fallbackWidth);
        }

        /// <summary>
        /// Must run before a new image replaces the current one; DisposeOfPreviousImage releases
        /// these captures after the swap.
        /// </summary>
        private void CreateReferenceToExistingImage()
        {
            this.previousBitmap = this.Drawable;
            this.previousGifMovie = this.gifMovie;
        }

        /// <summary>
        /// Called on the UI thread only after a new bitmap or movie has been applied.
        /// </summary>
        private void DisposeOfPreviousImage()
        {
            if (this.previousBitmap != null)
            {
                this.previousBitmap.Dispose();
                this.previousBitmap = null;
            }
            if (this.previousGifMovie != null)
            {
                this.previousGifMovie.Dispose();
                this.previousGifMovie = null;
            }
        }

        /// <summary>
        /// Releases the current drawable and movie. ClearImages then detaches the drawable from the
        /// view.
        /// </summary>
        private void DisposeUnmanagedResources()
        {
            if (this.isDisposed)
            {
                return;
            }

            this.Drawable?.Dispose();

            this.gifMovie?.Dispose();
            this.gifMovie = null;
        }

        /// <summary>
        /// Clears both the drawable and the bitmap slots so nothing stale is drawn before the new
        /// image arrives.
        /// </summary>
        private void ClearImages()
        {
            if (this.isDisposed)
            {
                return;
            }

            this.SetImageDrawable(null);
            this.SetImageBitmap(null);
        }

        /// <summary>
        /// Handles the client's result for a requested URL. If the view has moved on to another
        /// source, the result is ignored.
        /// </summary>
        private void HandleImageSourceDetermined(string originalImageSource, IQImageClientResponse<string> response)
        {
            CreateReferenceToExistingImage();

            var imgSrc = response.Value;
            if (this.imageSource != originalImageSource)
            {
                return;
            }

            // On error the source becomes the not-available image, so later reloads of this view
            // show it rather than request the URL again.
            if (response.Error != null)
            {
                this.InitializeFields(QViewImageBase.IMAGE_NOT_AVAILABLE_DEFAULT_IMAGE, string.Empty);
                SetImage(QViewImageBase.IMAGE_NOT_AVAILABLE_DEFAULT_IMAGE);
            }
            else
            {
                // On success the same source is loaded again, so GetWebImageDataDescriptor can
                // look it up in the client's cache.
                this.InitializeFields(this.imageSource, string.Empty);
                SetImage(this.imageSource);
            }
        }

        /// <summary>
        /// Returns at once; the load runs on a thread-pool task. Decoded results are applied later
        /// on the UI thread.
        /// </summary>
        public void UpdateImage(string imgSrc, string altTxt)
        {
            int generation = Interlocked.Increment(ref this.updateImageGeneration);
            Task.Run(() =>
            {
                lock (this.updateImageLock)
                {
                    // Checked inside the lock so a request replaced while it waited for the lock
                    // is skipped.
                    if (this.isDisposed || generation != Volatile.Read(ref this.updateImageGeneration))
                    {
                        return;
                    }

                    try
                    {
                        // Captures the old image before InitializeFields and SetImage replace
                        // state, so it can be disposed after the swap.
                        CreateReferenceToExistingImage();

                        InitializeFields(imgSrc, altTxt);
                        SetImage(this.imageSource);
                    }
                    catch (Exception ex)
                    {
                        QLog.Write(this, "Exception occurred setting image. " + ex.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Public entry that refuses to load without layout parameters; otherwise GetWidth would
        /// install zero-width parameters and nothing would load.
        /// </summary>
        public void SetImage()
        {
            if (this.LayoutParameters == null)
            {
                QLog.Write(this, @"Can not invoke SetImage() with non-zero Bounds as it will load the 
                    image using its intrinsic content size, causing potential crash for arbitrary large
                    images. Please specify an appropriate Bounds value containing non-zero width and 
                    height before invoking this function.", QLogLevel.Warning);
                return;
            }

            SetImage(this.imageSource);
        }

        /// <summary>
        /// Reads only dimensions (decode is false) through the same resource, file and web lookup
        /// chain. The file lookup returns the not-available descriptor for any non-HTTP source it
        /// cannot open, so the web step is reached only for HTTP URIs. An uncached URL still starts
        /// a fetch.
        /// </summary>
        public Android.Graphics.BitmapFactory.Options GetImageDataDescriptor()
        {
            Android.Graphics.BitmapFactory.Options imageDataDescriptor = null;

            ImageDataDescriptorArtifacts artifacts = null;
            imageDataDescriptor = GetResourceImageDataDescriptor(this.imageSource, false, out artifacts);

            if (imageDataDescriptor == null)
            {
                imageDataDescriptor = GetFileImageDataDescriptor(this.imageSource, false, out artifacts);
                if (imageDataDescriptor == null)
                {
                    imageDataDescriptor = GetWebImageDataDescriptor(this.imageSource, false, out artifacts);
                }
            }

            if (artifacts != null)
            {
                artifacts.Dispose();
                artifacts = null;
            }

            return imageDataDescriptor;
        }

        /// <summary>
        /// Does nothing when the width is 0, either because no layout parameters exist or because
        /// the layout width is 0. If loading throws, it tries the not-available image once and logs
        /// any second failure.
        /// </summary>
        private void SetImage(string imgSrc)
        {
            if (this.isDisposed)
            {
                return;
            }

            if (this.GetWidth() == 0)
            {
                return;
            }

            // Reset on every load because the resource lookup clears it only for default images.
            enableUpsampling = true;

            try
            {
                SetResizedImage(imgSrc);
            }
            catch (Exception ex)
            {
                QLog.DebugException(this, ex);
                try
                {
                    SetResizedImage(QViewImageBase.IMAGE_NOT_AVAILABLE_DEFAULT_IMAGE);
                }
                catch (Exception ex2)
                {
                    QLog.DebugException(this, ex2);
                }
            }
        }

        /// <summary>
        /// Decodes on the calling thread, which is a thread-pool thread when reached through
        /// UpdateImage. Only view changes are posted to the UI thread.
        /// </summary>
        private void SetResizedImage(string imgSrc)
        {
            if (this.isDisposed)
            {
                return;
            }

            // Null or empty sources load the not-available image instead.
            if (!ValidateImageSource(imgSrc))
            {
                SetResizedImage(QViewImageBase.IMAGE_NOT_AVAILABLE_DEFAULT_IMAGE);
                return;
            }

            // A substring test on the whole source, so a match anywhere in a path or URL counts as
            // a GIF.
            if (imgSrc.Contains(QViewImageBase.IMAGESOURCE_EXTENSION_GIF))
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    // To render GIFs correctly, we have to use software rendering.
                    // One approach is to turn off hardware acceleration just for this particular control.
                    if ((int)Build.VERSION.SdkInt >= 11)
                    {
                        try
                        {
                            SetLayerType(LayerType.Software, defaultPaint);
                        }
                        catch (Exception ex)
                        {
                            QLog.Write(this, @"Failed to set image layer to software rendering. " + ex.Message);
                        }
                    }
                });
            }

            // The same lookup order as GetImageDataDescriptor, but with decode true so real pixels
            // or a movie are produced.
            Android.Graphics.BitmapFactory.Options imageDataDescriptor = null;
            ImageDataDescriptorArtifacts artifacts = null;
            imageDataDescriptor = GetResourceImageDataDescriptor(imgSrc, true, out artifacts);

            if (imageDataDescriptor == null)
            {
                imageDataDescriptor = GetFileImageDataDescriptor(imgSrc, true, out artifacts);

                if (imageDataDescriptor == null)
                {
                    imageDataDescriptor = GetWebImageDataDescriptor(imgSrc, true, out artifacts);
                }
            }

            // Clears the current image before applying the new one. The artifacts and descriptor
            // are captured by this closure and released in its finally block.
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                try
                {
                    // Must run before ClearImages, which returns the drawable that is released
                    // here.
                    this.DisposeUnmanagedResources();
                    this.ClearImages();

                    if (artifacts != null)
                    {
                        if (artifacts.DecodedBitmap != null)
                        {
                            ValidateAndSetBitmap(artifacts.DecodedBitmap, imageDataDescriptor);
                        }
                        else if (artifacts.GifMovie != null)
                        {
                            ValidateAndSetGifMovie(artifacts.GifMovie);
                        }
                    }
                }
                catch (Exception ex)
                {
                    QLog.LogException(this, ex);
                }
                finally
                {
                    // Runs even if applying failed, so the wrappers from this load are released.
                    if (artifacts != null)
                    {
                        artifacts.Dispose();
                        artifacts = null;
                    }

                    if (imageDataDescriptor != null)
                    {
                        imageDataDescriptor.Dispose();
                        imageDataDescriptor = null;
                    }
                }
            });
        }

        /// <summary>
        /// Resolves the source to a drawable resource. With decode false, the Options keep
        /// InJustDecodeBounds set, so DecodeResource fills only OutWidth and OutHeight. With decode
        /// true, it first calls itself with decode false to get those bounds. Then it either
        /// prepares GIF scaling and a movie, or sets up sampled bitmap decoding.
        /// </summary>
        private Android.Graphics.BitmapFactory.Options GetResourceImageDataDescriptor(string imgSrc, bool decode, out ImageDataDescriptorArtifacts artifacts)
        {
            Android.Graphics.BitmapFactory.Options imageDataDescriptor = null;
            artifacts = null;

            int resourceId = 0;
            if (TryGetResourceIdForResource(imgSrc, out resourceId))
            {
                imageDataDescriptor = new Android.Graphics.BitmapFactory.Options();
                imageDataDescriptor.InJustDecodeBounds = true;

                artifacts = new ImageDataDescriptorArtifacts();
                artifacts.ResourceId = resourceId;

                if (decode)
                {
                    ImageDataDescriptorArtifacts justDecodeBoundArtifacts = null;
                    // The nested call only measures; its artifacts are released at once and only
                    // the bounds descriptor is kept.
                    var justDecodeBoundsDescriptor = GetResourceImageDataDescriptor(imgSrc, !decode, out justDecodeBoundArtifacts);
                    if (justDecodeBoundArtifacts != null)
                    {
                        justDecodeBoundArtifacts.Dispose();
                    }

                    if (imgSrc.Contains(QViewImageBase.IMAGESOURCE_EXTENSION_GIF))
                    {
                        // Example: a 250x100 GIF with layout width 333 gives scaledHeight
                        // (int)(333*100/250) = 133, widthScale 1.332 and heightScale 1.33.
                        scaledWidth = this.GetLayoutWidthOr(justDecodeBoundsDescriptor.OutWidth);
                        scaledHeight = (int)(scaledWidth * justDecodeBoundsDescriptor.OutHeight / justDecodeBoundsDescriptor.OutWidth);
                        widthScale = scaledWidth / justDecodeBoundsDescriptor.OutWidth;
                        heightScale = scaledHeight / justDecodeBoundsDescriptor.OutHeight;

                        using (Stream stream = QAndroidContext.CurrentContext.Resources.OpenRawResource(resourceId))
                        {
                            artifacts.GifMovie = Android.Graphics.Movie.DecodeStream(stream);
                        }

                        // The GIF keeps the bounds-only descriptor, so the DecodeResource call
                        // below yields no bitmap and SetResizedImage applies the movie instead.
                        imageDataDescriptor = justDecodeBoundsDescriptor;
                    }
                    else
                    {
                        PrepareImageDataDescriptorForSampling(imageDataDescriptor, justDecodeBoundsDescriptor);

                        if (justDecodeBoundsDescriptor != null)
                        {
                            justDecodeBoundsDescriptor.Dispose();
                        }
                    }
                }

                // For non-GIF sources this decodes with the prepared sample size; for GIFs and
                // measure-only calls it reads dimensions only.
                artifacts.DecodedBitmap = BitmapFactory.DecodeResource(QAndroidContext.CurrentContext.Resources, resourceId, imageDataDescriptor);

                // Disable up-sampling on the default image. Up-sampling default image will cause pixellation to the default image.
                if (imgSrc == QViewImageBase.IMAGE_PLACEHOLDER_DEFAULT_IMAGE ||
                    imgSrc == QViewImageBase.IMAGE_LOADING_DEFAULT_IMAGE ||
                    imgSrc == QViewImageBase.IMAGE_NOT_AVAILABLE_DEFAULT_IMAGE)
                {
                    // The default images keep their own size instead of being stretched to fill
                    // the view.
                    enableUpsampling = false;
                }
            }

            return imageDataDescriptor;
        }

        /// <summary>
        /// Treats the source as a file URI. HTTP URIs return null so the web lookup can handle
        /// them. A relative or unparsable string, a non-file URI, a missing file or any read error
        /// falls through to the not-available resource.
        /// </summary>
        private Android.Graphics.BitmapFactory.Options GetFileImageDataDescriptor(string imgSrc, bool decode, out ImageDataDescriptorArtifacts artifacts)
        {
            Android.Graphics.BitmapFactory.Options imageDataDescriptor = null;
            artifacts = null;

            if (QUriUtilities.IsHttpBasedUri(imgSrc))
            {
                return imageDataDescriptor;
            }

            if (file == null)
            {
                // Resolved on first use and reused for later lookups.
                file = QContext.Container.Resolve<IQFile>();
            }

            Uri uri = null;
            try
            {
                uri = new Uri(imgSrc);
                if (uri != null && uri.IsFile && file.Exists(uri.LocalPath))
                {
                    imageDataDescriptor = new Android.Graphics.BitmapFactory.Options();
                    imageDataDescriptor.InJustDecodeBounds = true;

                    artifacts = new ImageDataDescriptorArtifacts();
                    artifacts.LocalPath = uri.LocalPath;

                    if (decode)
                    {
                        ImageDataDescriptorArtifacts justDecodeBoundArtifacts = null;
                        var justDecodeBoundsDescriptor = GetFileImageDataDescriptor(imgSrc, !decode, out justDecodeBoundArtifacts);
                        if (justDecodeBoundArtifacts != null)
                        {
                            justDecodeBoundArtifacts.Dispose();
                        }

                        if (imgSrc.Contains(QViewImageBase.IMAGESOURCE_EXTENSION_GIF))
                        {
                            scaledWidth = this.GetLayoutWidthOr(justDecodeBoundsDescriptor.OutWidth);
                            scaledHeight = (int)(scaledWidth * justDecodeBoundsDescriptor.OutHeight / justDecodeBoundsDescriptor.OutWidth);
                            widthScale = scaledWidth / justDecodeBoundsDescriptor.OutWidth;
                            heightScale = scaledHeight / justDecodeBoundsDescriptor.OutHeight;

                            using (FileStream stream = File.OpenRead(uri.LocalPath))
                            {
                                // The whole GIF is read into memory. A short read throws, and the
                                // catch below turns it into the not-available fallback.
                                byte[] array = new byte[stream.Length];
                                var numBytesRead = stream.Read(array, 0, array.Length);
                                if (numBytesRead != array.Length)
                                {
                                    string message = string.Format("Cannot read the file specified by path '{0}' to the end. There are {1} bytes to read, but was able to read only {2} bytes.", uri.LocalPath, array.Length, numBytesRead);
                                    QLog.Write(this, message);
                                    throw new QException(this, message);
                                }
                                artifacts.GifMovie = Android.Graphics.Movie.DecodeByteArray(array, 0, array.Length);
                            }

                            imageDataDescriptor = justDecodeBoundsDescriptor;
                        }
                        else
                        {
                            PrepareImageDataDescriptorForSampling(imageDataDescriptor, justDecodeBoundsDescriptor);

                            if (justDecodeBoundsDescriptor != null)
                            {
                                justDecodeBoundsDescriptor.Dispose();
                            }
                        }
                    }

                    // Decoded even for GIFs; there the bounds-only descriptor makes this read
                    // dimensions only.
                    artifacts.DecodedBitmap = BitmapFactory.DecodeFile(uri.LocalPath, imageDataDescriptor);
                }
            }
            catch (Exception ex)
            {
                // Clears the partly filled artifacts and nulls the descriptor so the fallback
                // below replaces them.
                QLog.Write(this, string.Format("Error reading file at local path {0}. {1}", uri?.LocalPath, ex.Message));
                if (artifacts != null)
                {
                    artifacts.LocalPath = null;
                    artifacts.DecodedBitmap = null;
                    artifacts.GifMovie = null;
                }
                imageDataDescriptor = null;
            }

            // check if the file existed on disk, if so return otherwise try from the resource
            if (imageDataDescriptor == null)
            {
                // Also reached when the file is missing or the URI is not a file, not only on
                // errors.
                imageDataDescriptor = GetResourceImageDataDescriptor(QViewImageBase.IMAGE_NOT_AVAILABLE_DEFAULT_IMAGE, decode, out artifacts);
            }
            return imageDataDescriptor;
        }

        /// <summary>
        /// A cache hit is decoded as a local file. A miss shows the placeholder resource now and
        /// leaves the client to raise OnImageSourceDetermined when the fetch finishes.
        /// </summary>
        private Android.Graphics.BitmapFactory.Options GetWebImageDataDescriptor(string imgSrc, bool decode, out ImageDataDescriptorArtifacts artifacts)
        {
            Android.Graphics.BitmapFactory.Options imageDataDescriptor = null;
            artifacts = null;

            // Check if we have cache for the url.
            string localPath = null;
            if (imageClient.TryGetCache(imgSrc, out localPath))
            {
                imageDataDescriptor = GetFileImageDataDescriptor(localPath, decode, out artifacts);
            }
            else
            {
                // Set placeholder image while we are downloading in the background
                imageDataDescriptor = GetResourceImageDataDescriptor(QViewImageBase.IMAGE_PLACEHOLDER_DEFAULT_IMAGE, decode, out artifacts);

                // download the image in the background for later use
                imageClient.GetImageCacheForImageSource(imgSrc);
            }

            return imageDataDescriptor;
        }

        /// <summary>
        /// Turns the bounds descriptor into a real decode. Only InSampleSize shrinks the image;
        /// InScaled false and matching densities stop the decoder from also rescaling for screen
        /// density.
        /// </summary>
        private void PrepareImageDataDescriptorForSampling(Android.Graphics.BitmapFactory.Options imageDataDescriptor, Android.Graphics.BitmapFactory.Options justDecodeBoundsImageDataDescriptor)
        {
            imageDataDescriptor.InSampleSize = GetComputedInSampleSize(justDecodeBoundsImageDataDescriptor, GetWidth());
            imageDataDescriptor.InScaled = false;
            imageDataDescriptor.InDensity = imageDataDescriptor.InTargetDensity;
            imageDataDescriptor.InJustDecodeBounds = false;
        }

        /// <summary>
        /// Returns a power of two. Example: source width 4000 and required width 1000 give
        /// halfWidth 2000; 2000/1 &gt; 1000 doubles it to 2, and 2000/2 is not greater, so 2 is
        /// returned and the decoded width is 2000. The result keeps the decoded width at or above
        /// the required width.
        /// </summary>
        private int GetComputedInSampleSize(Android.Graphics.BitmapFactory.Options imageDataDescriptor, int requiredWidth)
        {
            int srcHeight = imageDataDescriptor.OutHeight;
            int srcWidth = imageDataDescriptor.OutWidth;
            int inSampleSize = 1;

            // A negative required width, such as a MatchParent layout, makes the screen in pixels
            // the target.
            if (requiredWidth < 0)
            {
                int deviceWidth = (int)(QContext.Device.ScreenSize.Width * QContext.Device.ScreenDensity);
                int deviceHeight = (int)(QContext.Device.ScreenSize.Height * QContext.Device.ScreenDensity);
                if (srcWidth > deviceWidth || srcHeight > deviceHeight)
                {
                    // Integer ratios pick the limiting side. Example: a 1080x1920 screen and a
                    // 2160x5760 image give 2 < 3, so height limits and requiredWidth =
                    // 2160*1920/5760 = 720.
                    if (srcWidth / deviceWidth < srcHeight / deviceHeight)
                    {
                        requiredWidth = srcWidth * deviceHeight / srcHeight;
                    }
                    else
                    {
                        requiredWidth = deviceWidth;
                    }
                }
                else
                {
                    // The image fits on screen, so the required width is the screen width, which
                    // is at least the source width, and no sampling happens.
                    requiredWidth = deviceWidth;
                }
            }

            if (srcWidth > requiredWidth)
            {
                var halfWidth = srcWidth / 2;
                while ((halfWidth / inSampleSize) > requiredWidth)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }

        /// <summary>
        /// Applies a decoded bitmap on the UI thread. When called from SetResizedImage's UI
        /// callback, RunOnUiThread runs this at once, before that callback's finally block.
        /// </summary>
        private void ValidateAndSetBitmap(Bitmap bitmap, Android.Graphics.BitmapFactory.Options descriptor)
        {
            if (this.isDisposed)
            {
                return;
            }

            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                try
                {
                    SetImageBitmap(bitmap);

                    // Records the bitmap size. OnMeasure reads these fields only while a GIF movie
                    // is set.
                    scaledWidth = bitmap.Width;
                    scaledHeight = bitmap.Height;

                    this.OnImageLoaded?.Invoke(this, null);

                    if (enableUpsampling)
                    {
                        SetScaleType(ImageView.ScaleType.FitCenter);
                        SetAdjustViewBounds(true);
                        this.ApplyBorder(QColor.Transparent, 0, 0);
                    }
                    else
                    {
                        // Fixes the view height from the image aspect ratio. Example: layout width
                        // 300 and a 600x400 decode give a height of 200.
                        LayoutParameters.Height = (int)(GetLayoutWidthOr(bitmap.Width) * (float)descriptor.OutHeight / descriptor.OutWidth);
                        SetScaleType(ImageView.ScaleType.CenterInside);
                        SetAdjustViewBounds(false);
                        this.ApplyBorder(unchecked((QColor)0xff000000), 1, 0);
                    }

                    // The old image is released only after the new one is shown.
                    DisposeOfPreviousImage();
                }
                catch (Exception ex)
                {
                    QLog.Write(this, string.Format("Error setting the image bitmap. {0}", ex.Message));
                }
            });
        }

        /// <summary>
        /// Switches the view to GIF mode; RequestLayout makes OnMeasure apply the scaled size
        /// computed during decoding.
        /// </summary>
        private void ValidateAndSetGifMovie(Android.Graphics.Movie movie)
        {
            if (this.isDisposed)
            {
                return;
            }

            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                try
                {
                    this.gifMovie = movie;
                    this.RequestLayout();
                    DisposeOfPreviousImage();
                }
                catch (Exception ex)
                {
                    QLog.Write(this, string.Format("Error setting the GIF movie. {0}", ex.Message));
                }
            });
        }

        /// <summary>
        /// Only null or empty sources are rejected; anything else goes to the lookup chain.
        /// </summary>
        private bool ValidateImageSource(string imgSrc)
        {
            if (string.IsNullOrEmpty(imgSrc))
            {
                QLog.DebugException(this, new QException(GetCannotCreateImageMessage(imgSrc)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches the source's lowercase file name without extension against drawables. Example:
        /// "Logo.png" looks up "logo". It then checks that the resource's stored path has the same
        /// extension, because same-named drawables with different extensions share one identifier.
        /// </summary>
        bool TryGetResourceIdForResource(string imgSrc, out int resourceId)
        {
            resourceId = QAndroidContext.CurrentContext.Resources.GetIdentifier(System.IO.Path.GetFileNameWithoutExtension(imgSrc).ToLower(), RESOURCE_TYPE_NAME_FOR_DRAWABLE, QAndroidContext.CurrentContext.PackageName);

            if (resourceId != 0)
            {
                try
                {
                    TypedValue val = new TypedValue();
                    QAndroidContext.CurrentContext.Resources.GetValue(resourceId, val, true);
                    string embeddedResourceIdPath = val.String != null ? val.String.ToString() : string.Empty;

                    // An ordinal, case-sensitive comparison of the two extensions; a mismatch or
                    // any exception resets the id to 0.
                    if (imgSrc.Substring(imgSrc.LastIndexOf(".", StringComparison.Ordinal)) != embeddedResourceIdPath.Substring(embeddedResourceIdPath.LastIndexOf(".")))
                    {
                        QLog.Write(this, "The embedded resource for image source '" + imgSrc + "' is conflicting with another embedded resource of the same name but different extension '" + embeddedResourceIdPath + "' in the application package. Android OS does not guarantee to return the correct resource id. Resource id is reset to 0.", QLogLevel.Error);
                        resourceId = 0;
                    }
                }
                catch (Exception ex)
                {
                    QLog.Write(this, ex.Message);
                    resourceId = 0;
                }
            }
            return resourceId != 0;
        }

        private string GetCannotCreateImageMessage(string imgSrc)
        {
            return string.Format(@"Cannot create image for source {0}. The image source must be a valid file system path, url to an external file, or the name of an embedded resource in the application package.", imgSrc);
        }

        /// <summary>
        /// Unsubscribes first so a late client result does not reload a disposed view. isDisposed
        /// is set after DisposeUnmanagedResources because that method returns early once the flag
        /// is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.imageClient != null)
                {
                    this.imageClient.OnImageSourceDetermined -= HandleImageSourceDetermined;
                }

                this.DisposeUnmanagedResources();
                this.isDisposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Draws the current GIF frame and calls Invalidate, so frames keep being drawn while a
        /// movie is set. Example: started at 1000 ms, now 3500 ms and duration 1000 gives frame
        /// time 500. A zero duration always shows time 0.
        /// </summary>
        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);

            // Read once into a local so the whole frame uses one movie even if the field is
            // replaced meanwhile.
            var movie = this.gifMovie;
            if (movie != null)
            {
                canvas.DrawColor(Color.Transparent);

                long now = SystemClock.UptimeMillis();

                // Set start time (if not already set)
                if (startTime == 0)
                {
                    startTime = now;
                }

                // Determine movie time. Loop it.
                int relTime = 0;

                int duration = movie.Duration();

                if (duration != 0)
                {
                    relTime = (int)((now - startTime) % movie.Duration());
                }

                movie.SetTime(relTime);

                // Scales the movie's native size up or down to the measured size computed from the
                // layout width.
                canvas.Scale(widthScale, heightScale);

                // Draw the movie with scales
                movie.Draw(canvas, 0, 0);

                this.Invalidate();
            }
        }

        /// <summary>
        /// In GIF mode the parent's measure specs are ignored and the precomputed scaled size is
        /// reported.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            if (this.gifMovie != null)
            {
                SetMeasuredDimension(
                        (int)this.scaledWidth,
                        (int)this.scaledHeight);
            }
            else
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
        }

        /// <summary>
        /// Carries the results of one lookup: the source's resource id or path, and a decoded
        /// bitmap or movie. Dispose only drops the movie reference, because a movie handed to
        /// ValidateAndSetGifMovie becomes the view's gifMovie, which the view disposes itself.
        /// </summary>
        private class ImageDataDescriptorArtifacts : IDisposable
        {
            public int ResourceId { get; set; }

            public string LocalPath { get; set; }

            public Android.Graphics.Bitmap DecodedBitmap { get; set; }

            public Android.Graphics.Movie GifMovie { get; set; }

            public ImageDataDescriptorArtifacts() { }

            public void Dispose() {
                Dispose(true);
                System.GC.SuppressFinalize(this);
            }

            public void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (DecodedBitmap != null)
                    {
                        DecodedBitmap.Dispose();
                        DecodedBitmap = null;
                    }

                    if (GifMovie != null)
                    {
                        GifMovie = null;
                    }
                }
            }
        }
    }
}
