// Stands in for Android.Content.Res.AssetManager of Xamarin's Mono.Android
// (android.content.res.AssetManager): the app's raw asset files (fonts …), kept where a Xamarin app
// keeps them, in the Assets folder beside its Resources folder.
using System.IO;
using Android.Host;
using Android.Runtime;

namespace Android.Content.Res
{
    [Register("android/content/res/AssetManager", DoNotGenerateAcw = true)]
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        /// <summary>
        /// Opens the asset at this path ("fonts/x.ttf"); a missing asset throws
        /// FileNotFoundException.
        /// </summary>
        internal Stream Open(string fileName)
        {
            string resources = Path.GetFullPath(Device.ResourcesDirectory).TrimEnd(Path.DirectorySeparatorChar);
            string path = Path.Combine(Path.GetDirectoryName(resources), "Assets", fileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(fileName);
            }
            return File.OpenRead(path);
        }
    }
}
