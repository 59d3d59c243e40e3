// Stands in for Android.Runtime.JNIEnv of Xamarin's Mono.Android: the JNI calls that generated binding
// code makes. References, classes and method ids are those of the stand-in's Java side (JavaHeap); a
// call goes to the Java object behind the reference, which is either a Java-side class of the stand-in
// or managed code implementing the method.
using System;
using Java.Interop;

namespace Android.Runtime
{
    public static class JNIEnv
    {
        /// <summary>
        /// Allocates an instance of the named Java class (for a generated implementor, the Java half of
        /// the managed object that is being made); FinishCreateInstance runs its constructor.
        /// </summary>
        public static IntPtr StartCreateInstance(string jniClassName, string signature, params JValue[] constructorParameters)
        {
            JavaObject instance = JavaHeap.FindClass(jniClassName).Allocate();
            return JavaHeap.NewLocalRef(instance);
        }

        public static unsafe void FinishCreateInstance(IntPtr instance, string signature, params JValue[] constructorParameters)
        {
            JavaObject target = JavaHeap.Deref(instance);
            object[] arguments;
            fixed (JValue* parameters = constructorParameters)
            {
                arguments = JavaHeap.ReadArguments(signature, (IntPtr) parameters);
            }
            target.Construct(signature, arguments);
        }

        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            string[] method = JavaHeap.Method(jmethod);
            JavaHeap.Invoke(JavaHeap.Deref(jobject), method[0], method[1], JavaHeap.ReadArguments(method[1], (IntPtr) parms));
        }

        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod)
        {
            CallVoidMethod(jobject, jmethod, null);
        }

        public static IntPtr GetMethodID(IntPtr kls, string name, string signature)
        {
            JavaHeap.Deref(kls);
            return JavaHeap.MethodId(name, signature);
        }

        public static IntPtr GetObjectClass(IntPtr jobject)
        {
            return JavaHeap.NewLocalRef(JavaHeap.Deref(jobject).Class.ClassObject);
        }

        public static string GetClassNameFromInstance(IntPtr jobject)
        {
            JavaObject value = JavaHeap.Deref(jobject);
            return value == null ? null : value.Class.Name.Replace('/', '.');
        }

        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz)
        {
            JavaObject value = JavaHeap.Deref(obj);
            JavaClassObject javaClass = JavaHeap.Deref(clazz) as JavaClassObject;
            if (javaClass == null)
            {
                throw new ArgumentException("Not a class reference.", nameof(clazz));
            }
            return value != null && JavaHeap.IsInstanceOf(value, javaClass.Described);
        }

        public static IntPtr NewGlobalRef(IntPtr jobject)
        {
            return JavaHeap.NewGlobalRef(JavaHeap.Deref(jobject));
        }

        public static void DeleteGlobalRef(IntPtr jobject)
        {
            JavaHeap.DeleteRef(jobject);
        }

        public static void DeleteLocalRef(IntPtr jobject)
        {
            JavaHeap.DeleteRef(jobject);
        }

        public static IntPtr NewString(string text)
        {
            return text == null ? IntPtr.Zero : JavaHeap.NewLocalRef(new JavaString(text));
        }

        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            JavaString text = (JavaString) JavaHeap.Deref(value);
            if (transfer == JniHandleOwnership.TransferLocalRef || transfer == JniHandleOwnership.TransferGlobalRef)
            {
                JavaHeap.DeleteRef(value);
            }
            return text == null ? null : text.Value;
        }

        /// <summary>
        /// A new local reference to the Java object behind a managed one (zero for null).
        /// </summary>
        public static IntPtr ToLocalJniHandle(IJavaObject value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }
            return JavaHeap.NewLocalRef(JavaHeap.Deref(value.Handle));
        }

        /// <summary>
        /// Java exceptions reach managed code here as thrown .NET exceptions, so none is ever left
        /// pending to clear.
        /// </summary>
        public static void ExceptionClear()
        {
        }
    }
}
