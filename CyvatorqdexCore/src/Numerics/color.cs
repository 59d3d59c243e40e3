using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Numerics
{
    /// <summary>
    /// Factory methods to create custom colours, convenience methods to return the components of a colour and predefined colours.
    /// </summary>
    public static class color
    {
        /// <summary>
        /// Method to create a custom colour with the given <code>red</code>, <code>green</code>, <code>blue</code> and <code>alpha</code> components.
        /// </summary>
        /// <param name="red">Value of the red component. The value lies in the range [0,255].</param>
        /// <param name="green">Value of the green component. The value lies in the range [0,255].</param>
        /// <param name="blue">Value of the blue component. The value lies in the range [0,255].</param>
        /// <param name="alpha">Value of the alpha component. The value lies in the range [0,255]. Default 255.</param>
        /// <returns>A colour with the given components.</returns>
        public static QColor rgba(byte red, byte green, byte blue, byte alpha = 255)
        {
            // The bytes are promoted to int before shifting, so an alpha of 128 or more sets the
            // sign bit. The uint cast keeps the same bit pattern, so the colour packs as
            // 0xAARRGGBB. For example, rgba(255, 128, 0) gives 0xFFFF8000.
            return (QColor)(uint)(alpha << 24 | red << 16 | green << 8 | blue);
        }
        /// <summary>
        /// Method to create a custom colour with the given <code>red</code>, <code>green</code> and <code>blue</code> components with an opaque alpha value.
        /// </summary>
        /// <param name="red">Value of the red component. The value lies in the range [0,255].</param>
        /// <param name="green">Value of the green component. The value lies in the range [0,255].</param>
        /// <param name="blue">Value of the blue component. The value lies in the range [0,255].</param>
        /// <returns>A colour with the given components.</returns>
        public static QColor rgb(byte red, byte green, byte blue)
        {
            // Uses the default alpha of 255, so the result is always fully opaque.
            return rgba(red, green, blue);
        }
        /// <summary>
        /// Method to return the red component of a given colour.
        /// </summary>
        /// <param name="value">The colour to return the red component of.</param>
        /// <returns>Value of the red component in the range [0,255].</returns>
        public static uint redComponent(QColor value)
        {
            // The value comes from the 0xAARRGGBB layout that rgba builds, with red in bits 16 to
            // 23.
            return value.Red();
        }
        /// <summary>
        /// Method to return the green component of a given colour.
        /// </summary>
        /// <param name="value">The colour to return the green component of.</param>
        /// <returns>Value of the green component in the range [0,255].</returns>
        public static uint greenComponent(QColor value)
        {
            // Green sits in bits 8 to 15 of the packed value.
            return value.Green();
        }
        /// <summary>
        /// Method to return the blue component of a given colour.
        /// </summary>
        /// <param name="value">The colour to return the blue component of.</param>
        /// <returns>Value of the blue component in the range [0,255].</returns>
        public static uint blueComponent(QColor value)
        {
            // Blue sits in the lowest 8 bits of the packed value.
            return value.Blue();
        }
        /// <summary>
        /// Method to return the alpha component of a given colour.
        /// </summary>
        /// <param name="value">The colour to return the alpha component of.</param>
        /// <returns>Value of the alpha component in the range [0,255].</returns>
        public static uint alphaComponent(QColor value)
        {
            // Alpha sits in the highest 8 bits, so 255 means opaque.
            return value.Alpha();
        }

        #region predefined colors
        /// <summary>
        /// These fields are read once when the type initialises and cannot be reassigned. Each one
        /// only re-exposes the matching QColor member under a lower-case name, for use from
        /// scripts.
        /// </summary>
        public static readonly QColor aliceBlue = QColor.AliceBlue;
        public static readonly QColor antiqueWhite = QColor.AntiqueWhite;
        public static readonly QColor aqua = QColor.Aqua;
        public static readonly QColor aquamarine = QColor.Aquamarine;
        public static readonly QColor azure = QColor.Azure;
        public static readonly QColor beige = QColor.Beige;
        public static readonly QColor black = QColor.Black;
        public static readonly QColor blanchedAlmond = QColor.BlanchedAlmond;
        public static readonly QColor bisque = QColor.Bisque;
        public static readonly QColor blue = QColor.Blue;
        public static readonly QColor blueViolet = QColor.BlueViolet;
        public static readonly QColor brown = QColor.Brown;
        public static readonly QColor burlyWood = QColor.BurlyWood;
        public static readonly QColor cadetBlue = QColor.CadetBlue;
        public static readonly QColor chartreuse = QColor.Chartreuse;
        public static readonly QColor chocolate = QColor.Chocolate;
        public static readonly QColor coral = QColor.Coral;
        public static readonly QColor cornflowerBlue = QColor.CornflowerBlue;
        public static readonly QColor cornsilk = QColor.Cornsilk;
        public static readonly QColor crimson = QColor.Crimson;
        /// <summary>
        /// cyan is an alias of Aqua, so the two fields compare equal.
        /// </summary>
        public static readonly QColor cyan = QColor.Aqua;
        public static readonly QColor darkBlue = QColor.DarkBlue;
        public static readonly QColor darkCyan = QColor.DarkCyan;
        public static readonly QColor darkGoldenrod = QColor.DarkGoldenrod;
        public static readonly QColor darkGray = QColor.DarkGray;
        public static readonly QColor darkGreen = QColor.DarkGreen;
        public static readonly QColor darkKhaki = QColor.DarkKhaki;
        public static readonly QColor darkMagenta = QColor.DarkMagenta;
        public static readonly QColor darkOliveGreen = QColor.DarkOliveGreen;
        public static readonly QColor darkOrange = QColor.DarkOrange;
        public static readonly QColor darkOrchid = QColor.DarkOrchid;
        public static readonly QColor darkRed = QColor.DarkRed;
        public static readonly QColor darkSalmon = QColor.DarkSalmon;
        public static readonly QColor darkSlateBlue = QColor.DarkSlateBlue;
        public static readonly QColor darkSlateGray = QColor.DarkSlateGray;
        public static readonly QColor darkSeaGreen = QColor.DarkSeaGreen;
        public static readonly QColor darkTurquoise = QColor.DarkTurquoise;
        public static readonly QColor darkViolet = QColor.DarkViolet;
        public static readonly QColor deepPink = QColor.DeepPink;
        public static readonly QColor deepSkyBlue = QColor.DeepSkyBlue;
        public static readonly QColor dimGray = QColor.DimGray;
        public static readonly QColor dodgerBlue = QColor.DodgerBlue;
        public static readonly QColor fireBrick = QColor.FireBrick;
        public static readonly QColor floralWhite = QColor.FloralWhite;
        public static readonly QColor forestGreen = QColor.ForestGreen;
        public static readonly QColor fuchsia = QColor.Fuchsia;
        public static readonly QColor gainsboro = QColor.Gainsboro;
        public static readonly QColor ghostWhite = QColor.GhostWhite;
        public static readonly QColor gold = QColor.Gold;
        public static readonly QColor goldenrod = QColor.Goldenrod;
        public static readonly QColor gray = QColor.Gray;
        public static readonly QColor green = QColor.Green;
        public static readonly QColor greenYellow = QColor.GreenYellow;
        public static readonly QColor honeydew = QColor.Honeydew;
        public static readonly QColor hotPink = QColor.HotPink;
        public static readonly QColor indianRed = QColor.IndianRed;
        public static readonly QColor indigo = QColor.Indigo;
        public static readonly QColor ivory = QColor.Ivory;
        public static readonly QColor khaki = QColor.Khaki;
        public static readonly QColor lavender = QColor.Lavender;
        public static readonly QColor lavenderBlush = QColor.LavenderBlush;
        public static readonly QColor lawnGreen = QColor.LawnGreen;
        public static readonly QColor lemonChiffon = QColor.LemonChiffon;
        public static readonly QColor lightBlue = QColor.LightBlue;
        public static readonly QColor lightCoral = QColor.LightCoral;
        public static readonly QColor lightCyan = QColor.LightCyan;
        public static readonly QColor lightGoldenrodYellow = QColor.LightGoldenrodYellow;
        public static readonly QColor lightGray = QColor.LightGray;
        public static readonly QColor lightGreen = QColor.LightGreen;
        public static readonly QColor lightPink = QColor.LightPink;
        public static readonly QColor lightSalmon = QColor.LightSalmon;
        public static readonly QColor lightSeaGreen = QColor.LightSeaGreen;
        public static readonly QColor lightSkyBlue = QColor.LightSkyBlue;
        public static readonly QColor lightSlateGray = QColor.LightSlateGray;
        public static readonly QColor lightSteelBlue = QColor.LightSteelBlue;
        public static readonly QColor lightYellow = QColor.LightYellow;
        public static readonly QColor lime = QColor.Lime;
        public static readonly QColor limeGreen = QColor.LimeGreen;
        public static readonly QColor linen = QColor.Linen;
        /// <summary>
        /// magenta is an alias of Fuchsia, so the two fields compare equal.
        /// </summary>
        public static readonly QColor magenta = QColor.Fuchsia;
        public static readonly QColor maroon = QColor.Maroon;
        public static readonly QColor mediumAquamarine = QColor.MediumAquamarine;
        public static readonly QColor mediumBlue = QColor.MediumBlue;
        public static readonly QColor mediumOrchid = QColor.MediumOrchid;
        public static readonly QColor mediumPurple = QColor.MediumPurple;
        public static readonly QColor mediumSeaGreen = QColor.MediumSeaGreen;
        public static readonly QColor mediumSlateBlue = QColor.MediumSlateBlue;
        public static readonly QColor mediumSpringGreen = QColor.MediumSpringGreen;
        public static readonly QColor mediumTurquoise = QColor.MediumTurquoise;
        public static readonly QColor mediumVioletRed = QColor.MediumVioletRed;
        public static readonly QColor midnightBlue = QColor.MidnightBlue;
        public static readonly QColor mintCream = QColor.MintCream;
        public static readonly QColor mistyRose = QColor.MistyRose;
        public static readonly QColor mocassin = QColor.Mocassin;
        public static readonly QColor navajoWhite = QColor.NavajoWhite;
        public static readonly QColor navy = QColor.Navy;
        public static readonly QColor oldLace = QColor.OldLace;
        public static readonly QColor olive = QColor.Olive;
        public static readonly QColor oliveDrab = QColor.OliveDrab;
        public static readonly QColor orange = QColor.Orange;
        public static readonly QColor orangeRed = QColor.OrangeRed;
        public static readonly QColor orchid = QColor.Orchid;
        public static readonly QColor paleGoldenRod = QColor.PaleGoldenRod;
        public static readonly QColor paleGreen = QColor.PaleGreen;
        public static readonly QColor paleTurquoise = QColor.PaleTurquoise;
        public static readonly QColor paleVioletRed = QColor.PaleVioletRed;
        public static readonly QColor papayaWhip = QColor.PapayaWhip;
        public static readonly QColor peachPuff = QColor.PeachPuff;
        public static readonly QColor peru = QColor.Peru;
        public static readonly QColor pink = QColor.Pink;
        public static readonly QColor plum = QColor.Plum;
        public static readonly QColor powderBlue = QColor.PowderBlue;
        public static readonly QColor purple = QColor.Purple;
        /// <summary>
        /// This is a library-specific named colour, not one of the common web colour names around
        /// it.
        /// </summary>
        public static readonly QColor cyvatorRed = QColor.CyvatorRed;
        public static readonly QColor rebeccaPurple = QColor.RebeccaPurple;
        public static readonly QColor red = QColor.Red;
        public static readonly QColor rosyBrown = QColor.RosyBrown;
        public static readonly QColor royalBlue = QColor.RoyalBlue;
        public static readonly QColor saddleBrown = QColor.SaddleBrown;
        public static readonly QColor salmon = QColor.Salmon;
        public static readonly QColor sandyBrown = QColor.SandyBrown;
        public static readonly QColor seaGreen = QColor.SeaGreen;
        public static readonly QColor seaShell = QColor.SeaShell;
        public static readonly QColor sienna = QColor.Sienna;
        public static readonly QColor silver = QColor.Silver;
        public static readonly QColor skyBlue = QColor.SkyBlue;
        public static readonly QColor slateBlue = QColor.SlateBlue;
        public static readonly QColor slateGray = QColor.SlateGray;
        public static readonly QColor snow = QColor.Snow;
        public static readonly QColor springGreen = QColor.SpringGreen;
        public static readonly QColor steelBlue = QColor.SteelBlue;
        public static readonly QColor tan = QColor.Tan;
        public static readonly QColor teal = QColor.Teal;
        public static readonly QColor thistle = QColor.Thistle;
        public static readonly QColor tomato = QColor.Tomato;
        /// <summary>
        /// The transparent colours sequence constructor fills new sequences with this value.
        /// </summary>
        public static readonly QColor transparent = QColor.Transparent;
        public static readonly QColor turquoise = QColor.Turquoise;
        public static readonly QColor violet = QColor.Violet;
        public static readonly QColor wheat = QColor.Wheat;
        public static readonly QColor white = QColor.White;
        public static readonly QColor whiteSmoke = QColor.WhiteSmoke;
        public static readonly QColor yellow = QColor.Yellow;
        public static readonly QColor yellowGreen = QColor.YellowGreen;
        #endregion
    }
}
