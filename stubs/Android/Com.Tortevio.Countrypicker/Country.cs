// Stands in for the Java class com.tortevio.countrypicker.Country of the country picker library that
// 001 binds: a country by its ISO 3166 code and English name. The countries come from .NET's region
// data (every region of a specific culture that has a two-letter code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Runtime;

namespace Com.Tortevio.Countrypicker
{
    [JavaClass("com/tortevio/countrypicker/Country")]
    internal sealed class Country : JavaObject
    {
        static List<Country> regions;

        readonly string code;
        readonly string name;

        public Country(string code, string name)
        {
            this.code = code;
            this.name = name;
        }

        [JavaMethod("getCode", "()Ljava/lang/String;")]
        public string GetCode()
        {
            return code;
        }

        [JavaMethod("getName", "()Ljava/lang/String;")]
        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// A new list of all countries, in the order of their ISO codes.
        /// </summary>
        public static List<Country> All()
        {
            lock (typeof(Country))
            {
                if (regions == null)
                {
                    Dictionary<string, Country> byCode = new Dictionary<string, Country>();
                    foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                    {
                        RegionInfo region;
                        try
                        {
                            region = new RegionInfo(culture.Name);
                        }
                        catch (ArgumentException)
                        {
                            continue;
                        }
                        string isoCode = region.TwoLetterISORegionName;
                        if (isoCode.Length != 2 || !isoCode.All(char.IsLetter) || byCode.ContainsKey(isoCode))
                        {
                            continue;
                        }
                        byCode[isoCode] = new Country(isoCode, region.EnglishName);
                    }
                    regions = byCode.Values.OrderBy(country => country.code, StringComparer.Ordinal).ToList();
                }
                return new List<Country>(regions);
            }
        }
    }
}
