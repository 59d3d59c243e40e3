// Stands in for Android.Content.Res.Configuration, Orientation and ScreenLayout of Xamarin's Mono.Android
// (android.content.res.Configuration): the device's configuration. The stand-in device is the phone that
// Display.Default describes: a portrait screen of normal size; its language is the host's user interface
// language.
using System.Globalization;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Util;

namespace Android.Content.Res
{
    [Register("android/content/res/Configuration", DoNotGenerateAcw = true)]
    public sealed class Configuration : Java.Lang.Object
    {
        internal Configuration()
        {
            Android.Graphics.Point size = new Android.Graphics.Point();
            Display.Default.GetSize(size);
            Orientation = size.X > size.Y ? Orientation.Landscape : Orientation.Portrait;
            ScreenLayout = ScreenLayout.SizeNormal;
            CultureInfo culture = CultureInfo.CurrentUICulture;
            string[] parts = culture.Name.Split('-');
            Locale = new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : string.Empty);
        }

        public Orientation Orientation { get; }

        public ScreenLayout ScreenLayout { get; }

        public Locale Locale { get; }

        public LocaleList Locales
        {
            get { return new LocaleList(new[] { Locale }); }
        }
    }

    /// <summary>
    /// The orientations of the screen, with Android's values (Configuration.ORIENTATION_*).
    /// </summary>
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    /// <summary>
    /// The screen size classes, with Android's values (Configuration.SCREENLAYOUT_SIZE_*).
    /// </summary>
    [System.Flags]
    public enum ScreenLayout
    {
        SizeNormal = 2,
        SizeXlarge = 4,
        SizeMask = 15,
    }
}
