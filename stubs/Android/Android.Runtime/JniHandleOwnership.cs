// Stands in for Android.Runtime.JniHandleOwnership of Xamarin's Mono.Android: what a wrapper does with
// the JNI reference it is given.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        /// <summary>
        /// The reference stays with the caller; the wrapper takes a global reference of its own.
        /// </summary>
        DoNotTransfer = 0,

        /// <summary>
        /// The wrapper takes over the local reference and deletes it once it holds a global one.
        /// </summary>
        TransferLocalRef = 1,

        /// <summary>
        /// The wrapper takes over the global reference as its own.
        /// </summary>
        TransferGlobalRef = 2,
    }
}
