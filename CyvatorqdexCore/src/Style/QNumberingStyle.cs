/*
 * Lists the marker kinds a numbering can use, from numeric, Roman, Greek and Latin sequences to
 * square, circle, diamond and triangle shapes.
 */
using System;

namespace Cyvator.qdex.Core.Style
{
    public enum QNumberingStyle
    {
        Decimal,
        DecimalLeadingZero,
        LowerRoman,
        UpperRoman,
        LowerGreek,
        UpperGreek,
        LowerLatin,
        /// <summary>
        /// LowerAlpha shares LowerLatin's value, so the two names compare equal, and UpperLatin
        /// still follows LowerLatin by one; UpperAlpha repeats this for UpperLatin.
        /// </summary>
        LowerAlpha = LowerLatin,
        UpperLatin,
        UpperAlpha = UpperLatin,
        BlackSquare,
        WhiteSquare,
        BlackCircle,
        WhiteCircle,
        BlackDiamond,
        WhiteDiamond,
        BlackRightTriangle,
        WhiteRightTriangle,
        BlackCircleFlat,
        BlackDot,
        BlackRing,
        BlackSquareFlat
    }
}
