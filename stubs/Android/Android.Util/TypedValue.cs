// Stands in for Android.Util.TypedValue of Xamarin's Mono.Android (android.util.TypedValue): a resource
// or theme value (Resources.GetValue, Theme.ResolveAttribute fill it), and the conversions of dimensions
// between units, computed as Android does.
using System;
using Android.Runtime;

namespace Android.Util
{
    [Register("android/util/TypedValue", DoNotGenerateAcw = true)]
    public class TypedValue : Java.Lang.Object
    {
        const int ComplexUnitShift = 0;
        const int ComplexUnitMask = 0xf;
        const int ComplexRadixShift = 4;
        const int ComplexRadixMask = 0x3;
        const int ComplexMantissaShift = 8;
        const int ComplexMantissaMask = 0xffffff;
        const float MantissaMultiplier = 1.0f / (1 << ComplexMantissaShift);
        static readonly float[] RadixMultipliers =
        {
            1.0f * MantissaMultiplier,
            1.0f / (1 << 7) * MantissaMultiplier,
            1.0f / (1 << 15) * MantissaMultiplier,
            1.0f / (1 << 23) * MantissaMultiplier,
        };

        public TypedValue()
        {
        }

        /// <summary>
        /// The value's data; for a dimension, the complex form (mantissa, radix and unit) that
        /// ComplexToDimensionPixelSize reads.
        /// </summary>
        public int Data { get; set; }

        /// <summary>
        /// For a string or a file resource, its text or path.
        /// </summary>
        public Java.Lang.ICharSequence String { get; set; }

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px:
                    return value;
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.Density;
            }
            return 0;
        }

        /// <summary>
        /// A dimension in complex form converted to whole pixels: rounded, and at least one pixel for a
        /// size that is not zero.
        /// </summary>
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics)
        {
            float value = ComplexToFloat(data);
            float f = ApplyDimension((ComplexUnitType) ((data >> ComplexUnitShift) & ComplexUnitMask), value, metrics);
            int result = (int) (f >= 0 ? f + 0.5f : f - 0.5f);
            if (result != 0)
            {
                return result;
            }
            if (value == 0)
            {
                return 0;
            }
            return value > 0 ? 1 : -1;
        }

        static float ComplexToFloat(int complex)
        {
            return (complex & (ComplexMantissaMask << ComplexMantissaShift)) * RadixMultipliers[(complex >> ComplexRadixShift) & ComplexRadixMask];
        }

        /// <summary>
        /// The complex form of a whole dimension (as aapt writes "56dp"), for Theme.ResolveAttribute.
        /// </summary>
        internal static int ComplexDimension(int value, ComplexUnitType unit)
        {
            return (value << ComplexMantissaShift) | ((int) unit << ComplexUnitShift);
        }
    }
}
