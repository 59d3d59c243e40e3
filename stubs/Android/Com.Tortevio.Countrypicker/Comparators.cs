// Stands in for the Java classes CountryPicker.ISOCodeComparator and CountryPicker.NameComparator of the
// country picker library that 001 binds: java.util.Comparator orders of countries, by code and by name,
// compared as Java compares strings (by UTF-16 code unit).
using System.Collections.Generic;
using Android.Runtime;

namespace Com.Tortevio.Countrypicker
{
    [JavaClass("com/tortevio/countrypicker/CountryPicker$ISOCodeComparator", "java/util/Comparator")]
    internal sealed class ISOCodeComparator : JavaObject, IComparer<Country>
    {
        [JavaMethod("compare", "(Lcom/tortevio/countrypicker/Country;Lcom/tortevio/countrypicker/Country;)I")]
        public int Compare(Country country, Country nextCountry)
        {
            return string.CompareOrdinal(country.GetCode(), nextCountry.GetCode());
        }
    }

    [JavaClass("com/tortevio/countrypicker/CountryPicker$NameComparator", "java/util/Comparator")]
    internal sealed class NameComparator : JavaObject, IComparer<Country>
    {
        [JavaMethod("compare", "(Lcom/tortevio/countrypicker/Country;Lcom/tortevio/countrypicker/Country;)I")]
        public int Compare(Country country, Country nextCountry)
        {
            return string.CompareOrdinal(country.GetName(), nextCountry.GetName());
        }
    }
}
