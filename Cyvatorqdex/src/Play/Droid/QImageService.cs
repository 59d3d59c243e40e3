using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Utilities;
using Unity;

namespace Cyvator.qdex.Play.Droid
{
    /// <summary>
    /// Image loading is built on FFImageLoading. A source string is sent down one of three paths:
    /// blank means a resource, a well-formed absolute URI means the URL path, and anything else
    /// means a file path.
    /// </summary>
    public class QImageService : QImageServiceBase
    {
		private static readonly Lazy<QImageService> instance = new Lazy<QImageService>(() => new QImageService());
		public static QImageService Instance
		{
			get
			{
				return instance.Value;
			}
		}

		#region Private Members

		private Lazy<IQFile> file;

		#endregion //Private Members

		#region Constructors/Destructor

		public QImageService()
		{
			file = new Lazy<IQFile>(() => QContext.Container.Resolve<IQFile>());
		}

		#endregion //Constructors/Destructor

		#region Public Methods

		public override async Task PreloadImageAsync(string uri, QImageParameters parameters = null)
		{
			// A blank URI is passed to the resource path, which returns without doing anything
			// when the name is blank.
			if (string.IsNullOrWhiteSpace(uri))
			{
				await PreloadImageFromResourceAsync(uri, parameters);
			}
			else if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
			{
				await PreloadImageFromUrlAsync(uri, parameters);
			}
			else
			{
				await PreloadImageFromFileAsync(uri, parameters);
			}
		}

		public override async Task PreloadImageFromUrlAsync(string url, QImageParameters parameters = null)
		{
			if (string.IsNullOrWhiteSpace(url))
				return;

			TaskParameter request;
			var sourceUri = new Uri(url);
			// Resource URIs drop the leading slash of the path to get the name; file URIs use the
			// local path; every other scheme is downloaded with retries.
			switch (sourceUri.Scheme)
			{
				case ("resource"): request = ImageService.Instance.LoadCompiledResource(sourceUri.PathAndQuery.Substring(1)); break;
				case ("file"): request = ImageService.Instance.LoadFile(sourceUri.LocalPath); break;
				default: request = ImageService.Instance.LoadUrl(url).Retry(MaxRetries, MillisecondsBetweenRetries); break;
			}

			request = HandleParameters(request, parameters);

			await request.PreloadAsync();
		}

		public override async Task PreloadImageFromFileAsync(string filePath, QImageParameters parameters = null)
		{
			if (string.IsNullOrWhiteSpace(filePath))
				return;

			TaskParameter request = ImageService.Instance.LoadFile(filePath);
			request = HandleParameters(request, parameters);
			await request.PreloadAsync();
		}

		public override async Task PreloadImageFromResourceAsync(string resourceName, QImageParameters parameters = null)
		{
			if (string.IsNullOrWhiteSpace(resourceName))
				return;

			TaskParameter request = ImageService.Instance.LoadCompiledResource(resourceName);
			request = HandleParameters(request, parameters);
			await request.PreloadAsync();
		}

		/// <summary>
		/// Only headers are read here, not pixels. It tries a drawable resource first, then a local
		/// file; if neither matches, size is 0x0 and the result is false.
		/// </summary>
		public override bool TryDecodeImageSize(string uri, out QSize<int> size)
		{
			BitmapFactory.Options dataDescriptor = null;
			dataDescriptor = GetResourceImageDataDescriptor(uri);
			if (dataDescriptor == null)
			{
				dataDescriptor = GetFileImageDataDescriptor(uri);
			}
			size = (dataDescriptor != null) ? new QSize<int>(dataDescriptor.OutWidth, dataDescriptor.OutHeight) : new QSize<int>(0, 0);
			return dataDescriptor != null;
		}

		#endregion //Public Methods

		#region Protected Methods

		/// <summary>
		/// Each transformation is added in a fixed order, so blur comes before circle and crop,
		/// downsampling comes before rotation, and sepia is last; changing the order changes the
		/// result.
		/// </summary>
		protected override TaskParameter HandleParameters(TaskParameter taskParameter, QImageParameters parameters)
		{
			if (parameters != null)
			{
				if (parameters.UseLoadingPlaceholder) taskParameter = taskParameter.LoadingPlaceholder(LoadingImage);
				if (parameters.UseErrorPlaceholder) taskParameter = taskParameter.ErrorPlaceholder(BrokenImage);

				if (parameters.BlurRadius > 0) taskParameter = taskParameter.Transform(new BlurredTransformation(parameters.BlurRadius));
				if (parameters.HasCircleTransform)
				{
                    if (parameters.CircleBorderSize > 0)
                    {
                        taskParameter = taskParameter.Transform(new CircleTransformation(parameters.CircleBorderSize, parameters.CircleBorderColor.ToString()));
                    } else
                    {
                        taskParameter = taskParameter.Transform(new CircleTransformation());
                    }
                }
				if (parameters.ColorSpaceRgbawMatrix != null) taskParameter = taskParameter.Transform(new ColorSpaceTransformation(parameters.ColorSpaceRgbawMatrix));
				// A zoom factor of 1 or less means no crop.
				if (parameters.CropZoomFactor > 1 ) taskParameter = taskParameter.Transform(new CropTransformation(parameters.CropZoomFactor, parameters.CropOffsetX, parameters.CropOffsetY, parameters.CropWidthRatio, parameters.CropHeightRatio));
				if (parameters.FlipHorizontal) taskParameter = taskParameter.Transform(new FlipTransformation(FFImageLoading.Transformations.FlipType.Horizontal));
				if (parameters.FlipVertical) taskParameter = taskParameter.Transform(new FlipTransformation(FFImageLoading.Transformations.FlipType.Vertical));
				if (parameters.Greyscale) taskParameter = taskParameter.Transform(new GrayscaleTransformation());

				if (parameters.RequestedWidth > 0 || parameters.RequestedHeight > 0) taskParameter = taskParameter.DownSample(parameters.RequestedWidth, parameters.RequestedHeight, parameters.AllowUpscale);

				// Angles within 0.0001 of zero count as no rotation, so float noise doesn't add a
				// transform.
				if (Math.Abs(parameters.RotateDegrees) > 0.0001f) taskParameter = taskParameter.Transform(new RotateTransformation(parameters.RotateDegrees, parameters.RotateCounterClockwise, parameters.ResizeAfterRotation));

				if (parameters.RoundedCornerRadius > 0)
				{
					var rctParameters = new QRoundedTransformation(parameters.RoundedCornerRadius, parameters.RoundTopLeftCorner, parameters.RoundTopRightCorner, parameters.RoundBottomLeftCorner, parameters.RoundBottomRightCorner);
					taskParameter = taskParameter.Transform(rctParameters);
				}
				if (parameters.Sepia) taskParameter = taskParameter.Transform(new SepiaTransformation());
			}
			return taskParameter;
		}

		#endregion //Protected Methods

		#region Private Methods

		private BitmapFactory.Options GetResourceImageDataDescriptor(string uri)
		{
			BitmapFactory.Options dataDescriptor = null;
			if (TryGetResourceIdForResource(uri, out var resId))
			{
				dataDescriptor = new BitmapFactory.Options { InJustDecodeBounds = true };
				BitmapFactory.DecodeResource(QAndroidContext.CurrentContext.Resources, resId, dataDescriptor);
			}
			return dataDescriptor;
		}

		private BitmapFactory.Options GetFileImageDataDescriptor(string imgSrc)
		{
			BitmapFactory.Options dataDescriptor = null;
			// HTTP sources are never treated as local files; they return null.
			if (string.IsNullOrWhiteSpace(imgSrc) || QUriUtilities.IsHttpBasedUri(imgSrc)) return dataDescriptor;
			Uri localUri = null;
			try
			{
				localUri = new Uri(imgSrc);
				if (localUri != null && localUri.IsFile && file.Value.Exists(localUri.LocalPath))
				{
					dataDescriptor = new BitmapFactory.Options { InJustDecodeBounds = true };
					BitmapFactory.DecodeFile(localUri.LocalPath, dataDescriptor);
				}
			}
			catch (Exception ex)
			{
				QLog.Write(this, $"Error reading file at local path {localUri?.LocalPath}. {ex.Message}", QLogLevel.Error);
				dataDescriptor = null;
			}
			return dataDescriptor;
		}

		private bool TryGetResourceIdForResource(string imgSrc, out int resourceId)
		{
			// The drawable lookup uses the file name in lower case without its extension, so
			// "Background.PNG" looks up "background".
			resourceId = QAndroidContext.CurrentContext.Resources.GetIdentifier(System.IO.Path.GetFileNameWithoutExtension(imgSrc).ToLower(), "drawable", QAndroidContext.CurrentContext.PackageName);

			/********   here is the android image source conflict :   **********/
			/* 
			 * when we have a image of the same name but with different file extension in the project, 
			 * the image loader will retrieve resources incorrectly.
			 * example
			 * get resource id for background.png -> getResources().getIdentifier("background", "drawable", context.getPackageName()); 
			 * where background.jpg exists as well will result in resource id of that background.jpg. 
			 */
			if (resourceId != 0)
			{
				try
				{
					var resValue = new TypedValue();
					QAndroidContext.CurrentContext.Resources.GetValue(resourceId, resValue, true);
					// The ".png" in imgSrc is compared with the extension of the resolved resource
					// file. A source with no dot makes Substring throw, which the catch turns into
					// id 0.
					string resolvedFilePath = resValue.String == null ? string.Empty : resValue.String.ToString();

					//disable android image loader capability of retrieving the image resource when there is a conflict 
					//as we should load the image as a file stream rather than retrieve a resource id. -> which won't match based on filename
					if (imgSrc.Substring(imgSrc.LastIndexOf(".", StringComparison.Ordinal)) != resolvedFilePath.Substring(resolvedFilePath.LastIndexOf(".", StringComparison.OrdinalIgnoreCase)))
					{
						QLog.Write(this, $"The embedded resource for image source '{imgSrc}' is conflicting with another embedded resource of the same name but different extension '{resolvedFilePath}' in the application package. Android OS does not guarantee to return the correct resource id. Resource id is reset to 0.", QLogLevel.Information);
						resourceId = 0;
					}
				}
				catch (Exception ex)
				{
					QLog.Write(this, ex.Message, QLogLevel.Error);
					resourceId = 0;
				}
			}
			return resourceId != 0;
		}

		#endregion //Private Methods

		#region IQImageDecoder Implementation

		/// <summary>
		/// Load the image based on given source uri and the image the load parameters
		/// </summary>
		/// <param name="uri">Source uri of the image</param>
		/// <param name="parameters">Image load parameters</param>
		/// <returns>IQNativeImage</returns>
		public override async Task<IQNativeImage> LoadImageAsync(string uri, QImageParameters parameters = null)
		{
			if (string.IsNullOrWhiteSpace(uri))
				return await LoadImageFromResourceAsync(uri, parameters);
			if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
				return await LoadImageFromUrlAsync(uri, parameters);
			return await LoadImageFromFileAsync(uri, parameters);
		}

		/// <summary>
		/// Load the image from given web uri
		/// </summary>
		/// <param name="url">Image web uri</param>
		/// <param name="parameters">Image load parameters</param>
		/// <returns>IQNativeImage</returns>
		public override async Task<IQNativeImage> LoadImageFromUrlAsync(string url, QImageParameters parameters = null)
		{
			// Unlike the preload path, only null is rejected here; an empty string reaches new Uri
			// and throws.
			if (url == null) return null;

			TaskParameter request;
			var sourceUri = new Uri(url);
			switch (sourceUri.Scheme)
			{
				case ("resource"): request = ImageService.Instance.LoadCompiledResource(sourceUri.PathAndQuery.Substring(1)); break;
				case ("file"): request = ImageService.Instance.LoadFile(sourceUri.LocalPath); break;
				default: request = ImageService.Instance.LoadUrl(url).Retry(MaxRetries, MillisecondsBetweenRetries); break;
			}
			request = HandleParameters(request, parameters);
			// FFImageLoading resolves the drawable and only its Bitmap is kept in the returned
			// wrapper.
			var bitmap = (await request.AsBitmapDrawableAsync()).Bitmap;
			return new QNativeImage(bitmap);
		}

		/// <summary>
		/// Load the image from given file path
		/// </summary>
		/// <param name="filePath">An absolute path (string) to an image file.</param>
		/// <param name="parameters">Image load parameters</param>
		/// <returns>IQNativeImage</returns>
		public override async Task<IQNativeImage> LoadImageFromFileAsync(string filePath, QImageParameters parameters = null)
        {
            if(filePath == null) return null;
        
            TaskParameter request = ImageService.Instance.LoadFile(filePath);
            request = HandleParameters(request, parameters);
            var bitmap = (await request.AsBitmapDrawableAsync()).Bitmap;
            return new QNativeImage(bitmap);
        }

		/// <summary>
		/// Load a resource image from given resource name
		/// </summary>
		/// <param name="resourceName">Name of the resource image</param>
		/// <param name="parameters">Image load parameters</param>
		/// <returns>IQNativeImage</returns>
		public override async Task<IQNativeImage> LoadImageFromResourceAsync(string resourceName, QImageParameters parameters = null)
		{
			if (resourceName == null) return null;

			TaskParameter request = ImageService.Instance.LoadCompiledResource(resourceName);
			request = HandleParameters(request, parameters);
			var bitmap = (await request.AsBitmapDrawableAsync()).Bitmap;
			return new QNativeImage(bitmap);
		}

        /// <summary>
        /// Load the image based on the source of the image and display it on the given image view
        /// </summary>
        /// <param name="uri">Source uri of the image</param>
        /// <param name="imageView">Image view object where to display the image</param>
        /// <param name="parameters">Image load parameters</param>
        /// <returns>IScheduledWork</returns>
        public override IScheduledWork LoadIntoImageView(string uri, IDisposable imageView, QImageParameters parameters = null)
		{
			if (string.IsNullOrWhiteSpace(uri))
                return LoadResourceIntoImageView(uri, imageView, parameters);
            else if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
				return LoadUrlIntoImageView(uri, imageView, parameters);
            else
                return LoadFileIntoImageView(uri, imageView, parameters);
		}

		/// <summary>
		/// Load given image from web uri and display it on the given image view
		/// </summary>
		/// <param name="url">Source uri of the web image</param>
		/// <param name="imageView">Image view object where to display the image</param>
		/// <param name="parameters">Image load parameters</param>
		/// <returns>IScheduledWork</returns>
		public override IScheduledWork LoadUrlIntoImageView(string url, IDisposable imageView, QImageParameters parameters = null)
		{
			// Non-Android image views return null instead of scheduling work.
			var androidImageView = imageView as ImageView;
			if (androidImageView == null) return null;

			TaskParameter request;
			var sourceUri = new Uri(url);
			switch (sourceUri.Scheme)
			{
				// Unlike the other loaders, a resource URI here loads as an embedded resource
				// using the full URL.
				case ("resource"): request = ImageService.Instance.LoadEmbeddedResource(url); break;
				case ("file"): request = ImageService.Instance.LoadFile(sourceUri.LocalPath); break;
				default:
					// URL and file loads get placeholders before HandleParameters runs, so the
					// parameter placeholders win when both are set.
					request = ImageService.Instance.LoadUrl(url).Retry(MaxRetries, MillisecondsBetweenRetries)
					          .FadeAnimation(false, false).LoadingPlaceholder(LoadingImage).ErrorPlaceholder(BrokenImage); break;
			}

			request = HandleParameters(request, parameters);

			return request.Into(androidImageView);
		}

		/// <summary>
		/// Load the image from given file path and display it on the given image view
		/// </summary>
		/// <param name="filePath">An absolute path (string) to an image file.</param>
		/// <param name="imageView">Image view object where to display the image</param>
		/// <param name="parameters">Image load parameters</param>
		/// <returns>IScheduledWork</returns>
		public override IScheduledWork LoadFileIntoImageView(string filePath, IDisposable imageView, QImageParameters parameters = null)
		{
			var androidImageView = imageView as ImageView;
			if (androidImageView == null) return null;

			TaskParameter request = ImageService.Instance.LoadFile(filePath)
			          .FadeAnimation(false, false).LoadingPlaceholder(LoadingImage).ErrorPlaceholder(BrokenImage);

			request = HandleParameters(request, parameters);

			return request.Into(androidImageView);
		}

		/// <summary>
		/// Load a resource image from given resource name and display it on the given image view
		/// </summary>
		/// <param name="resourceName">Name of the resource image</param>
		/// <param name="imageView">Image view object where to display the image</param>
		/// <param name="parameters">Image load parameters</param>
		/// <returns>IScheduledWork</returns>
		public override IScheduledWork LoadResourceIntoImageView(string resourceName, IDisposable imageView, QImageParameters parameters = null)
		{
			var androidImageView = imageView as ImageView;
			if (androidImageView == null) return null;

            string resource = null;

            if(string.IsNullOrWhiteSpace(resourceName)) {
                // With no name, a stock image is chosen by ReferenceId. Without parameters the
                // resource is null.
                resource = parameters == null ? null : GetStockImageName(parameters.ReferenceId);
            } else {
                resource = resourceName;
            }

            TaskParameter request = ImageService.Instance.LoadCompiledResource(resource)
					  .FadeAnimation(false, false).LoadingPlaceholder(LoadingImage).ErrorPlaceholder(BrokenImage);

			request = HandleParameters(request, parameters);

			return request.Into(androidImageView);
		}

		public override async Task InvalidateUrlAsync(string url, bool includeTransformations = true)
		{
			if (url != null)
			{
				// Clears every cache layer for the URL, with transformed variants included by
				// default.
				await ImageService.Instance.InvalidateCacheEntryAsync(url, FFImageLoading.Cache.CacheType.All, includeTransformations);
			}
		}

		#endregion //IQImageDecoder Implementation
	}
}
