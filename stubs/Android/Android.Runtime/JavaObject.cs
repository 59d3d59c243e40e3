// Part of the stand-in's JNI layer (no counterpart in Mono.Android): an object on the Java side. JNI
// handles refer to these. A Java library class that the app binds (com.tortevio.countrypicker) is a
// subclass marked [JavaClass] whose [JavaMethod] methods are its Java methods; any other Java object is
// the Java half of a managed object (its Peer), whose Java methods are the managed ones that carry a
// [Register] name and signature.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    /// <summary>
    /// Names the Java class that a Java-side class stands in for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string name, params string[] interfaces)
        {
            Name = name;
            Interfaces = interfaces;
        }

        public string Name { get; }

        public string[] Interfaces { get; }
    }

    /// <summary>
    /// Marks a method of a Java-side class as the Java method with this name and JNI signature
    /// ("&lt;init&gt;" for a constructor).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class JavaMethodAttribute : Attribute
    {
        public JavaMethodAttribute(string name, string signature)
        {
            Name = name;
            Signature = signature;
        }

        public string Name { get; }

        public string Signature { get; }
    }

    internal class JavaObject
    {
        protected JavaObject()
        {
            Class = JavaHeap.ClassOfImplementation(GetType());
        }

        internal JavaObject(JavaClass javaClass)
        {
            Class = javaClass;
        }

        public JavaClass Class { get; internal set; }

        /// <summary>
        /// The managed object that stands for this Java object, if one has been made or bound.
        /// </summary>
        public Java.Lang.Object Peer { get; internal set; }

        /// <summary>
        /// Runs the Java constructor with this signature, when the class declares one.
        /// </summary>
        internal void Construct(string signature, object[] arguments)
        {
            if (JavaHeap.FindJavaMethod(GetType(), "<init>", signature) != null)
            {
                JavaHeap.Invoke(this, "<init>", signature, arguments);
            }
        }

        public override string ToString()
        {
            return Class.Name.Replace('/', '.') + "@" + GetHashCode().ToString("x");
        }
    }

    /// <summary>
    /// A java.lang.String.
    /// </summary>
    [JavaClass("java/lang/String", "java/lang/CharSequence")]
    internal sealed class JavaString : JavaObject
    {
        public JavaString(string value)
            : base(JavaHeap.FindClass("java/lang/String"))
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// A java.lang.Class: the class object that a class reference points at.
    /// </summary>
    [JavaClass("java/lang/Class")]
    internal sealed class JavaClassObject : JavaObject
    {
        public JavaClassObject(JavaClass described)
            : base(JavaHeap.FindClass("java/lang/Class"))
        {
            Described = described;
        }

        public JavaClass Described { get; }
    }

    /// <summary>
    /// A java.util.ArrayList, as JavaList hands a managed list to Java.
    /// </summary>
    [JavaClass("java/util/ArrayList", "java/util/List", "java/util/Collection")]
    internal sealed class JavaArrayList : JavaObject
    {
        public JavaArrayList()
        {
            Items = new List<JavaObject>();
        }

        public List<JavaObject> Items { get; }
    }
}
