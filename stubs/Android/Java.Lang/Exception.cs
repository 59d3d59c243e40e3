// Stands in for Java.Lang.Exception of Xamarin's Mono.Android (java.lang.Exception): a Java exception
// as a .NET one.
using System;

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.NoSuchFieldException, thrown by Class.GetDeclaredField.
    /// </summary>
    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.IllegalAccessException, thrown by Field.Get on a field that is not accessible.
    /// </summary>
    public class IllegalAccessException : Exception
    {
        public IllegalAccessException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.IllegalStateException, thrown for a call at a time the object does not allow it.
    /// </summary>
    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.IllegalArgumentException.
    /// </summary>
    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message)
            : base(message)
        {
        }
    }
}
