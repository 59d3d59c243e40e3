// Stands in for Android.Util.ComplexUnitType of Xamarin's Mono.Android: the units of a dimension, with
// Android's values (TypedValue.COMPLEX_UNIT_*).
namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }
}
