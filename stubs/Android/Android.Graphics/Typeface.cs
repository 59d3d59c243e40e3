// Stands in for Android.Graphics.Typeface of Xamarin's Mono.Android (android.graphics.Typeface): a font
// family and its style. The system faces are kept by name; a face from the app's assets is kept by its
// file, which must exist.
using System;
using System.IO;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Typeface", DoNotGenerateAcw = true)]
    public class Typeface : Java.Lang.Object
    {
        static readonly Typeface defaultFace = new Typeface("sans-serif", TypefaceStyle.Normal);
        static readonly Typeface defaultBold = new Typeface("sans-serif", TypefaceStyle.Bold);
        static readonly Typeface monospace = new Typeface("monospace", TypefaceStyle.Normal);
        static readonly Typeface serif = new Typeface("serif", TypefaceStyle.Normal);

        Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        public static Typeface Default
        {
            get { return defaultFace; }
        }

        public static Typeface DefaultBold
        {
            get { return defaultBold; }
        }

        public static Typeface Monospace
        {
            get { return monospace; }
        }

        public static Typeface Serif
        {
            get { return serif; }
        }

        internal TypefaceStyle Style { get; }

        /// <summary>
        /// The family ("sans-serif", "serif", "monospace") or the asset file the face was made from.
        /// </summary>
        internal string FamilyName { get; }

        internal bool IsMonospace
        {
            get { return FamilyName == "monospace"; }
        }

        /// <summary>
        /// The face of the family of familyName (the default one for null) in the given style.
        /// </summary>
        public static Typeface Create(Typeface familyName, TypefaceStyle style)
        {
            Typeface family = familyName ?? defaultFace;
            if (family.Style == style)
            {
                return family;
            }
            return new Typeface(family.FamilyName, style);
        }

        /// <summary>
        /// The face of a font file among the app's assets; throws when there is no such asset.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (mgr == null || path == null)
            {
                throw new ArgumentNullException(mgr == null ? nameof(mgr) : nameof(path));
            }
            // Opening the asset throws when the app has no such file.
            using (Stream stream = mgr.Open(path))
            {
            }
            return new Typeface(path, TypefaceStyle.Normal);
        }
    }

    /// <summary>
    /// The styles of a typeface, with Android's values (Typeface.NORMAL …).
    /// </summary>
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }
}
