// Stands in for Android.Runtime.AndroidEnvironment, RaiseThrowableEventArgs and GeneratedEnumAttribute of
// Xamarin's Mono.Android: an exception that escapes the app's code run from the UI loop is first raised
// to UnhandledExceptionRaiser's handlers; when none marks it handled, it goes on (the app crashes).
using System;

namespace Android.Runtime
{
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>
        /// Tells the handlers of an unhandled exception; true when one handled it.
        /// </summary>
        internal static bool RaiseUnhandled(Exception exception)
        {
            EventHandler<RaiseThrowableEventArgs> handler = UnhandledExceptionRaiser;
            if (handler == null)
            {
                return false;
            }
            RaiseThrowableEventArgs args = new RaiseThrowableEventArgs(exception);
            handler(null, args);
            return args.Handled;
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Marks a parameter or return value that the binding generator turned from an int into an enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
