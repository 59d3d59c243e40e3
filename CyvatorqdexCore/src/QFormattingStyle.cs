/*
 * Defines text formatting styles as bit flags in a uint, so a set of styles is their bitwise OR.
 * Each flag is 1 shifted left by its index in QFormattingStyleBit. For example, Bold|Italic is 1|2
 * = 3, and Inspectable is 1 << 13 = 8192. None is 0, meaning no style.
 */
using System;

namespace Cyvator.qdex.Core
{
    [Flags]
    public enum QFormattingStyle : uint
    {
        None = 0,
        Bold = 1 << QFormattingStyleBit.BoldBit,
        Italic = 1 << QFormattingStyleBit.ItalicBit,
        Underline = 1 << QFormattingStyleBit.UnderlineBit,
        Superscript = 1 << QFormattingStyleBit.SuperscriptBit,
        Subscript = 1 << QFormattingStyleBit.SubscriptBit,
        Highlight = 1 << QFormattingStyleBit.HighlightBit,
        Foreground = 1 << QFormattingStyleBit.ForegroundBit,
        Background = 1 << QFormattingStyleBit.BackgroundBit,
        Font = 1 << QFormattingStyleBit.FontBit,
        FontSize = 1 << QFormattingStyleBit.FontSizeBit,
        Scale = 1 << QFormattingStyleBit.ScaleBit,
        Link = 1 << QFormattingStyleBit.LinkBit,
        Image = 1 << QFormattingStyleBit.ImageBit,
        Inspectable = 1 << QFormattingStyleBit.InspectableBit
    }

    /// <summary>
    /// Bit indexes run from 0 to 13 with no gaps or repeats. A new style needs an unused index here
    /// and a matching flag above, or two flags would share a bit.
    /// </summary>
    internal static class QFormattingStyleBit
    {
        public const int BoldBit = 0;
        public const int ItalicBit = 1;
        public const int UnderlineBit = 2;
        public const int SuperscriptBit = 3;
        public const int SubscriptBit = 4;
        public const int HighlightBit = 5;
        public const int ForegroundBit = 6;
        public const int BackgroundBit = 7;
        public const int FontBit = 8;
        public const int FontSizeBit = 9;
        public const int ScaleBit = 10;
        public const int LinkBit = 11;
        public const int ImageBit = 12;
        public const int InspectableBit = 13;
    }
}
