// Stands in for Android.Views.InflateException of Xamarin's Mono.Android: a layout file that cannot be
// turned into views.
using System;

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message)
            : base(message)
        {
        }

        public InflateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
