/*
 * Names sixteen style properties as a plain enum numbered from zero; unlike QStyleKey it carries
 * no type attributes and adds Orientation.
 */
namespace Cyvator.qdex.Core.Style
{
    public enum QStyles
    {
        Bold,
        Italic,
        Underline,
        Superscript,
        Subscript,
        FontName,
        FontSize,
        ForegroundColor,
        BackgroundColor,
        MarginTop,
        MarginBottom,
        MarginLeft,
        MarginRight,
        WidthPercentage,
        UseNativeStyles,
        Orientation
    }
}
