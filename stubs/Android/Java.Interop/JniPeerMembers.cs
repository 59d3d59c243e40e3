// Stands in for Java.Interop.JniPeerMembers: the Java class of a binding type and the calls on its
// instances. Each Invoke…Method("name.(signature)…") call is sent through the stand-in's JNI layer to the
// Java object behind the wrapper: the managed replacement of a Java library class, or managed code that
// implements the method.
using System;
using Android.Runtime;

namespace Java.Interop
{
    public class JniPeerMembers
    {
        readonly string jniPeerTypeName;
        JniType jniPeerType;
        JniInstanceMethods instanceMethods;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            if (jniPeerTypeName == null)
            {
                throw new ArgumentNullException(nameof(jniPeerTypeName));
            }
            this.jniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
        }

        public Type ManagedPeerType { get; }

        public JniType JniPeerType
        {
            get
            {
                if (jniPeerType == null)
                {
                    jniPeerType = new JniType(new JniObjectReference(JavaHeap.FindClass(jniPeerTypeName).ClassHandle));
                }
                return jniPeerType;
            }
        }

        public JniInstanceMethods InstanceMethods
        {
            get
            {
                if (instanceMethods == null)
                {
                    instanceMethods = new JniInstanceMethods(this);
                }
                return instanceMethods;
            }
        }

        internal string JniPeerTypeName
        {
            get { return jniPeerTypeName; }
        }

        /// <summary>
        /// Constructors and instance methods of the Java class, addressed by "name.(signature)return".
        /// </summary>
        public sealed class JniInstanceMethods
        {
            readonly JniPeerMembers members;

            internal JniInstanceMethods(JniPeerMembers members)
            {
                this.members = members;
            }

            /// <summary>
            /// Allocates the Java object; FinishCreateInstance then runs its constructor.
            /// </summary>
            public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
            {
                // declaringType is ignored, so the object always has this members' Java class.
                // Java.Interop allocates an object of the Java class that belongs to
                // declaringType.
                JavaObject instance = JavaHeap.FindClass(members.JniPeerTypeName).Allocate();
                return new JniObjectReference(JavaHeap.NewLocalRef(instance));
            }

            public unsafe void FinishCreateInstance(string constructorSignature, Java.Lang.Object self, JniArgumentValue* parameters)
            {
                JavaObject target = JavaHeap.Deref(self.Handle);
                object[] arguments = JavaHeap.ReadArguments(constructorSignature, (IntPtr) parameters);
                target.Construct(constructorSignature, arguments);
            }

            public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters)
            {
                object result = Invoke(encodedMember, self, (IntPtr) parameters);
                return new JniObjectReference(JavaHeap.NewLocalRef((JavaObject) result));
            }

            public unsafe void InvokeVirtualVoidMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters)
            {
                Invoke(encodedMember, self, (IntPtr) parameters);
            }

            public unsafe int InvokeVirtualInt32Method(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters)
            {
                return (int) Invoke(encodedMember, self, (IntPtr) parameters);
            }

            static object Invoke(string encodedMember, Java.Lang.Object self, IntPtr parameters)
            {
                // "getCountryByISO.(Ljava/lang/String;)Lcom/tortevio/countrypicker/Country;"
                int split = encodedMember.IndexOf(".(", StringComparison.Ordinal);
                if (split < 0)
                {
                    throw new ArgumentException("Not a \"name.(signature)\" member: " + encodedMember, nameof(encodedMember));
                }
                string name = encodedMember.Substring(0, split);
                string signature = encodedMember.Substring(split + 1);
                JavaObject target = JavaHeap.Deref(self.Handle);
                return JavaHeap.Invoke(target, name, signature, JavaHeap.ReadArguments(signature, parameters));
            }
        }
    }
}
