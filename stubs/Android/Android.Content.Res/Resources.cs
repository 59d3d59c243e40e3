// Stands in for Android.Content.Res.Resources of Xamarin's Mono.Android (android.content.res.Resources):
// the app's resources as its Resource class names them and its Resources folder holds them (values,
// drawables, raw files), with the device's configuration and display metrics. The stand-in throws
// NotFoundException for a resource id or file that the app lacks.
using System;
using System.Globalization;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Content.Res
{
    [Android.Runtime.Register("android/content/res/Resources", DoNotGenerateAcw = true)]
    public class Resources : Java.Lang.Object
    {
        static readonly Resources system = new Resources(null);

        readonly Context context;

        internal Resources(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// The system's resources (android.R), with the device's configuration.
        /// </summary>
        public static Resources System
        {
            get { return system; }
        }

        public Configuration Configuration
        {
            get { return new Configuration(); }
        }

        public DisplayMetrics DisplayMetrics
        {
            get
            {
                DisplayMetrics metrics = new DisplayMetrics();
                Display.Default.GetMetrics(metrics);
                return metrics;
            }
        }

        ResourceTable Table
        {
            get { return ResourceTable.For(context); }
        }

        /// <summary>
        /// A dimension resource ("160dp") in pixels of the device's display.
        /// </summary>
        public float GetDimension(int id)
        {
            string value = Table.Value("dimen", id);
            if (value == null)
            {
                throw NotFound(id);
            }
            string number = value.TrimEnd('d', 'i', 'p', 's', 'x');
            float size = float.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
            string unit = value.Substring(number.Length);
            switch (unit)
            {
                case "px":
                    return TypedValue.ApplyDimension(ComplexUnitType.Px, size, DisplayMetrics);
                case "sp":
                    return TypedValue.ApplyDimension(ComplexUnitType.Sp, size, DisplayMetrics);
                default:
                    return TypedValue.ApplyDimension(ComplexUnitType.Dip, size, DisplayMetrics);
            }
        }

        /// <summary>
        /// The id of the resource of this name and kind ("icon", "drawable"), or 0 when the app has
        /// none. The name may carry its kind and package too ("com.app:drawable/icon").
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            int colon = name.IndexOf(':');
            if (colon >= 0)
            {
                name = name.Substring(colon + 1);
            }
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                defType = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            return string.IsNullOrEmpty(defType) ? 0 : Table.Id(defType, name);
        }

        /// <summary>
        /// Fills outValue with the value of a resource: for a file resource (a drawable, a raw file)
        /// its path in the package, "res/drawable/NAME.png".
        /// </summary>
        public void GetValue(int id, TypedValue outValue, bool resolveRefs)
        {
            string path = ResourceFile.Find(id);
            if (path == null)
            {
                throw NotFound(id);
            }
            string folder = global::System.IO.Path.GetFileName(global::System.IO.Path.GetDirectoryName(path));
            outValue.String = new Java.Lang.String("res/" + folder + "/" + global::System.IO.Path.GetFileName(path));
        }

        /// <summary>
        /// The file of a raw (or drawable) resource, to read.
        /// </summary>
        public Stream OpenRawResource(int id)
        {
            string path = ResourceFile.Find(id);
            if (path == null)
            {
                throw NotFound(id);
            }
            return File.OpenRead(path);
        }

        /// <summary>
        /// A drawable resource: an image file gives a bitmap drawable; the stand-in draws nothing, so
        /// a drawable described in XML (a shape) is an empty gradient drawable.
        /// </summary>
        public Drawable GetDrawable(int id, Theme theme)
        {
            string path = ResourceFile.Find(id);
            if (path == null)
            {
                throw NotFound(id);
            }
            if (string.Equals(global::System.IO.Path.GetExtension(path), ".xml", StringComparison.OrdinalIgnoreCase))
            {
                return new GradientDrawable();
            }
            return new BitmapDrawable(this, BitmapFactory.DecodeResource(this, id, null));
        }

        static NotFoundException NotFound(int id)
        {
            return new NotFoundException("Resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// The theme of a context: the style resource it was given, and the values of the theme
        /// attributes that the app looks up.
        /// </summary>
        [Android.Runtime.Register("android/content/res/Resources$Theme", DoNotGenerateAcw = true)]
        public sealed class Theme : Java.Lang.Object
        {
            /// <summary>
            /// The height of an action bar on a phone, in dips (Material design).
            /// </summary>
            const int ActionBarSizeDip = 56;

            internal Theme()
            {
            }

            /// <summary>
            /// The style resource set with SetTheme, or 0.
            /// </summary>
            internal int StyleId { get; set; }

            /// <summary>
            /// Fills outValue with a theme attribute's value; false when the theme has no such
            /// attribute. The stand-in's themes know the action bar size (android's and the support
            /// library's attribute).
            /// </summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                if (resid == Android.Resource.Attribute.ActionBarSize || IsAppAttribute(resid, "actionBarSize"))
                {
                    outValue.Data = TypedValue.ComplexDimension(ActionBarSizeDip, ComplexUnitType.Dip);
                    return true;
                }
                return false;
            }

            static bool IsAppAttribute(int resid, string name)
            {
                int id = ResourceTable.For(null).Id("attr", name);
                return id != 0 && id == resid;
            }
        }
    }
}
