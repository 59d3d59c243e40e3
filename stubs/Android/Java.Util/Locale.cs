// Stands in for Java.Util.Locale of Xamarin's Mono.Android (java.util.Locale): a language and a country,
// as BCP 47 names them.
using Android.Runtime;

namespace Java.Util
{
    [Register("java/util/Locale", DoNotGenerateAcw = true)]
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = language == null ? string.Empty : language.ToLowerInvariant();
            Country = country == null ? string.Empty : country.ToUpperInvariant();
        }

        internal string Language { get; }

        internal string Country { get; }

        /// <summary>
        /// "en-GB"; "und" when the locale has no language.
        /// </summary>
        public string ToLanguageTag()
        {
            string language = Language.Length == 0 ? "und" : Language;
            return Country.Length == 0 ? language : language + "-" + Country;
        }

        public override string ToString()
        {
            return Country.Length == 0 ? Language : Language + "_" + Country;
        }
    }
}
