// Stands in for System.Security.Policy.Url of the Mono class library that a Xamarin.Android app runs on: the
// URL a piece of code came from. On .NET the type (package System.Security.Permissions) throws
// PlatformNotSupportedException when it is made, so the app's web links would fail; here it keeps the URL.
namespace System.Security.Policy
{
    public sealed class Url
    {
        readonly string value;

        public Url(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            value = name;
        }

        /// <summary>
        /// The URL as given.
        /// </summary>
        public string Value
        {
            get { return value; }
        }
    }
}
