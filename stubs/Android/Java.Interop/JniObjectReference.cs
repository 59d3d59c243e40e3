// Stands in for Java.Interop.JniObjectReference: a JNI reference (local or global) to a Java object, as
// the Invoke…Method calls of JniPeerMembers return it.
using System;

namespace Java.Interop
{
    public struct JniObjectReference
    {
        internal JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}
