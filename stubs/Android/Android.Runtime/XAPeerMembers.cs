// Stands in for Android.Runtime.XAPeerMembers of Xamarin's Mono.Android: the JniPeerMembers that
// generated binding classes create for their Java class.
using System;
using Java.Interop;

namespace Android.Runtime
{
    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType)
            : base(jniPeerTypeName, managedPeerType)
        {
        }
    }
}
