// Stands in for Android.Graphics.Color of Xamarin's Mono.Android: a 32-bit ARGB colour, with the named
// colours and the packing helpers of android.graphics.Color.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A
        {
            get { return (byte) (argb >> 24); }
            set { argb = (argb & 0x00FFFFFF) | (value << 24); }
        }

        public byte R
        {
            get { return (byte) (argb >> 16); }
        }

        public byte G
        {
            get { return (byte) (argb >> 8); }
        }

        public byte B
        {
            get { return (byte) argb; }
        }

        public static Color Black
        {
            get { return new Color(unchecked((int) 0xFF000000)); }
        }

        public static Color White
        {
            get { return new Color(unchecked((int) 0xFFFFFFFF)); }
        }

        public static Color Red
        {
            get { return new Color(unchecked((int) 0xFFFF0000)); }
        }

        public static Color DimGray
        {
            get { return new Color(unchecked((int) 0xFF696969)); }
        }

        public static Color LightGray
        {
            get { return new Color(unchecked((int) 0xFFD3D3D3)); }
        }

        public static Color Transparent
        {
            get { return new Color(0x00FFFFFF); }
        }

        public int ToArgb()
        {
            return argb;
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha << 24) | ((red & 0xFF) << 16) | ((green & 0xFF) << 8) | (blue & 0xFF));
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return Argb(255, red, green, blue);
        }

        public static int GetAlphaComponent(int color)
        {
            return (color >> 24) & 0xFF;
        }

        public static int GetRedComponent(int color)
        {
            return (color >> 16) & 0xFF;
        }

        public static int GetGreenComponent(int color)
        {
            return (color >> 8) & 0xFF;
        }

        public static int GetBlueComponent(int color)
        {
            return color & 0xFF;
        }

        /// <summary>
        /// Parses "#RRGGBB" or "#AARRGGBB", as android.graphics.Color.parseColor does.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Android's parseColor also accepts colour names such as "red" and throws
            // Java.Lang.IllegalArgumentException; this stub takes only the '#' forms and throws
            // System.ArgumentException, or FormatException from long.Parse for a bad hex digit.
            if (colorString == null || !colorString.StartsWith("#", StringComparison.Ordinal) || (colorString.Length != 7 && colorString.Length != 9))
            {
                throw new ArgumentException("Unknown color");
            }
            long value = long.Parse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (colorString.Length == 7)
            {
                value |= 0xFF000000;
            }
            return new Color(unchecked((int) value));
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public override string ToString()
        {
            return "#" + argb.ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
