// Stands in for Android.Net.MailTo of Xamarin's Mono.Android (android.net.MailTo): a "mailto:" URL taken
// apart into its recipients, copy recipients, subject and body (RFC 6068).
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Net
{
    [Register("android/net/MailTo", DoNotGenerateAcw = true)]
    public class MailTo : Java.Lang.Object
    {
        const string MailToScheme = "mailto:";

        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        MailTo()
        {
        }

        /// <summary>
        /// The recipients, comma separated: those before the "?" and any "to" header.
        /// </summary>
        public string To
        {
            get { return Header("to"); }
        }

        public string Cc
        {
            get { return Header("cc"); }
        }

        public string Subject
        {
            get { return Header("subject"); }
        }

        public string Body
        {
            get { return Header("body"); }
        }

        public static bool IsMailTo(string url)
        {
            return url != null && url.StartsWith(MailToScheme, StringComparison.OrdinalIgnoreCase);
        }

        public static MailTo Parse(string url)
        {
            if (!IsMailTo(url))
            {
                throw new ParseException("Not a mailto scheme");
            }
            MailTo mailTo = new MailTo();
            string rest = url.Substring(MailToScheme.Length);
            int fragment = rest.IndexOf('#');
            if (fragment >= 0)
            {
                rest = rest.Substring(0, fragment);
            }
            int query = rest.IndexOf('?');
            string address = query >= 0 ? rest.Substring(0, query) : rest;
            if (query >= 0)
            {
                foreach (string pair in rest.Substring(query + 1).Split('&'))
                {
                    if (pair.Length == 0)
                    {
                        continue;
                    }
                    int equals = pair.IndexOf('=');
                    string name = System.Uri.UnescapeDataString(equals >= 0 ? pair.Substring(0, equals) : pair);
                    string value = equals >= 0 ? Decode(pair.Substring(equals + 1)) : string.Empty;
                    mailTo.headers[name] = value;
                }
            }
            address = Decode(address);
            string to = mailTo.Header("to");
            if (to != null)
            {
                address = address.Length == 0 ? to : address + ", " + to;
            }
            mailTo.headers["to"] = address;
            return mailTo;
        }

        static string Decode(string value)
        {
            return System.Uri.UnescapeDataString(value);
        }

        string Header(string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>
    /// android.net.ParseException, thrown for a URL that is not a mailto: URL.
    /// </summary>
    public class ParseException : Java.Lang.Exception
    {
        public ParseException(string message)
            : base(message)
        {
        }
    }
}
