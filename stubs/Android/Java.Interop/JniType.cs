// Stands in for Java.Interop.JniType: a Java class, held by a global reference to its class object.
namespace Java.Interop
{
    public sealed class JniType
    {
        internal JniType(JniObjectReference peerReference)
        {
            PeerReference = peerReference;
        }

        public JniObjectReference PeerReference { get; }
    }
}
