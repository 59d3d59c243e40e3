// Stands in for Android.Views.TextureView of Xamarin's Mono.Android (android.view.TextureView): a view
// whose surface GL draws into. As on Android, its surface becomes available once the view is laid out
// with a size, and the listener hears of its size changes; nothing is shown.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    [Register("android/view/TextureView", DoNotGenerateAcw = true)]
    public class TextureView : View
    {
        SurfaceTexture surface;

        public TextureView(Context context)
            : base(context)
        {
        }

        public TextureView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected TextureView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            ISurfaceTextureListener listener = SurfaceTextureListener;
            if (surface == null)
            {
                if (w > 0 && h > 0)
                {
                    surface = new SurfaceTexture(0);
                    if (listener != null)
                    {
                        listener.OnSurfaceTextureAvailable(surface, w, h);
                    }
                }
            }
            else if (listener != null)
            {
                listener.OnSurfaceTextureSizeChanged(surface, w, h);
            }
        }

        [Register("android/view/TextureView$SurfaceTextureListener")]
        public interface ISurfaceTextureListener : IJavaObject
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);

            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);

            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);

            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }
}
