// Stands in for Java.Lang.Object of Xamarin's Mono.Android: a managed object that stands for a Java
// object through a JNI handle. A binding wrapper gets the handle of an existing Java object; an app's own
// subclass (a listener, an activity, a view) is its own Java object, whose Java half is made the first
// time its handle is asked for.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public class Object : IJavaObject, IDisposable
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));

        IntPtr handle;
        bool makesJavaHalf;

        /// <summary>
        /// For managed subclasses: the Java half is made when the handle is first needed.
        /// </summary>
        public Object()
        {
            makesJavaHalf = true;
        }

        /// <summary>
        /// Wraps an existing Java object (a zero handle leaves the object unbound, for a binding
        /// constructor to create its Java instance).
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle
        {
            get
            {
                if (handle == IntPtr.Zero && makesJavaHalf)
                {
                    lock (this)
                    {
                        if (makesJavaHalf)
                        {
                            makesJavaHalf = false;
                            JavaObject javaHalf = new JavaObject(JavaHeap.ClassOfManaged(GetType()));
                            javaHalf.Peer = this;
                            handle = JavaHeap.NewGlobalRef(javaHalf);
                        }
                    }
                }
                return handle;
            }
        }

        /// <summary>
        /// The object's class (getClass()).
        /// </summary>
        public Class Class
        {
            get { return new Class(GetType()); }
        }

        public virtual JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        protected virtual IntPtr ThresholdClass
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        protected virtual Type ThresholdType
        {
            get { return typeof(Object); }
        }

        /// <summary>
        /// Binds this wrapper to a Java object: it keeps a global reference of its own (or takes over a
        /// transferred global one), releases a transferred local reference, and becomes the Java object's
        /// managed peer if it has none yet.
        /// </summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            makesJavaHalf = false;
            if (value == IntPtr.Zero)
            {
                handle = IntPtr.Zero;
                return;
            }
            JavaObject javaObject = JavaHeap.Deref(value);
            handle = transfer == JniHandleOwnership.TransferGlobalRef ? value : JavaHeap.NewGlobalRef(javaObject);
            if (transfer == JniHandleOwnership.TransferLocalRef)
            {
                JavaHeap.DeleteRef(value);
            }
            if (javaObject.Peer == null)
            {
                javaObject.Peer = this;
            }
        }

        /// <summary>
        /// The managed object for a JNI reference: the Java object's managed peer when it is a T,
        /// otherwise a new wrapper of the binding type of its Java class (or of T's invoker).
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return (T) GetObject(handle, transfer, typeof(T));
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }

        internal static object GetObject(IntPtr handle, JniHandleOwnership transfer, Type type)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            JavaObject javaObject = JavaHeap.Deref(handle);
            if (javaObject.Peer != null && type.IsInstanceOfType(javaObject.Peer))
            {
                if (transfer != JniHandleOwnership.DoNotTransfer)
                {
                    JavaHeap.DeleteRef(handle);
                }
                return javaObject.Peer;
            }
            Type wrapperType = JavaHeap.WrapperType(javaObject.Class, type);
            return JavaHeap.CreateWrapper(wrapperType, handle, transfer);
        }

        /// <summary>
        /// A .NET string as a java.lang.String, as Xamarin converts it.
        /// </summary>
        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        /// <summary>
        /// A .NET int as a java.lang.Integer, as Xamarin converts it.
        /// </summary>
        public static implicit operator Object(int value)
        {
            return new Integer(value);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the global reference; the Java object forgets this peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            makesJavaHalf = false;
            if (handle == IntPtr.Zero)
            {
                return;
            }
            JavaObject javaObject = JavaHeap.Deref(handle);
            if (javaObject.Peer == this)
            {
                javaObject.Peer = null;
            }
            JavaHeap.DeleteRef(handle);
            handle = IntPtr.Zero;
        }
    }
}
