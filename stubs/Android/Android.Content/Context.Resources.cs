// Stands in for the resources part of Android.Content.Context of Xamarin's Mono.Android
// (android.content.Context): the app's resources, assets and theme, its data folders, the package
// manager and the content resolver.
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Content
{
    public abstract partial class Context
    {
        Resources resources;
        AssetManager assets;
        Resources.Theme theme;

        public virtual Resources Resources
        {
            get
            {
                if (resources == null)
                {
                    resources = new Resources(this);
                }
                return resources;
            }
        }

        public virtual AssetManager Assets
        {
            get
            {
                if (assets == null)
                {
                    assets = new AssetManager();
                }
                return assets;
            }
        }

        public virtual Resources.Theme Theme
        {
            get
            {
                if (theme == null)
                {
                    theme = new Resources.Theme();
                }
                return theme;
            }
        }

        /// <summary>
        /// The app's cache folder (cache in its data folder).
        /// </summary>
        public virtual Java.IO.File CacheDir
        {
            get { return DataFolder("cache"); }
        }

        /// <summary>
        /// The app's files folder (files in its data folder).
        /// </summary>
        internal Java.IO.File FilesDir
        {
            get { return DataFolder("files"); }
        }

        public virtual ContentResolver ContentResolver
        {
            get { return ContentResolver.Instance; }
        }

        public virtual PackageManager PackageManager
        {
            get { return PackageManager.Instance; }
        }

        /// <summary>
        /// Sets the style resource of this context's theme.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
            Theme.StyleId = resid;
        }

        public Drawable GetDrawable(int id)
        {
            return Resources.GetDrawable(id, Theme);
        }

        static Java.IO.File DataFolder(string name)
        {
            string path = Path.Combine(Device.DataDirectory, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
