// Stands in for Android.Graphics.SurfaceTexture of Xamarin's Mono.Android (android.graphics.SurfaceTexture):
// the surface a texture view shows, that GL draws into. It stands for the surface only; nothing is drawn.
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/SurfaceTexture", DoNotGenerateAcw = true)]
    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName)
        {
        }
    }
}
