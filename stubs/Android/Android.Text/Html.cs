// Stands in for Android.Text.Html and Android.Text.FromHtmlOptions of Xamarin's Mono.Android
// (android.text.Html): turns HTML into displayable text as Android's legacy mode does: white space runs
// collapse to one space, a line break ends a line, a paragraph or block is set off by a blank line, other
// tags are dropped and character references are decoded.
using System.Net;
using System.Text.RegularExpressions;
using Android.Runtime;

namespace Android.Text
{
    /// <summary>
    /// How FromHtml separates blocks, with Android's values (Html.FROM_HTML_MODE_*).
    /// </summary>
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
    }

    [Register("android/text/Html", DoNotGenerateAcw = true)]
    public class Html : Java.Lang.Object
    {
        static readonly Regex WhiteSpace = new Regex(@"\s+");
        static readonly Regex LineBreak = new Regex(@"<br\s*/?>", RegexOptions.IgnoreCase);
        static readonly Regex Block = new Regex(@"\s*</?(p|div|h[1-6]|ul|ol|li|blockquote)(\s[^>]*)?>\s*", RegexOptions.IgnoreCase);
        static readonly Regex Tag = new Regex(@"<[^>]*>");
        static readonly Regex BlankLines = new Regex(@"\n{3,}");

        Html()
        {
        }

        public static ISpanned FromHtml(string source)
        {
            return FromHtml(source, FromHtmlOptions.ModeLegacy);
        }

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            string text = WhiteSpace.Replace(source ?? string.Empty, " ");
            text = LineBreak.Replace(text, "\n");
            text = Block.Replace(text, "\n\n");
            text = Tag.Replace(text, string.Empty);
            text = BlankLines.Replace(text, "\n\n").Trim('\n');
            return new SpannableStringBuilder(WebUtility.HtmlDecode(text));
        }
    }
}
