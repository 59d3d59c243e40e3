// Stands in for Android.Runtime.RegisterAttribute of Xamarin's Mono.Android: ties a managed type or
// member to its Java class, method name and JNI signature. The stand-in's JNI layer reads it to find the
// managed wrapper type of a Java class and the callback ("connector") of a Java method that managed code
// implements.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method |
        AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
            : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        /// <summary>
        /// The Java name: a class path such as "com/tortevio/countrypicker/Country", or a method or
        /// field name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The JNI signature of a method, such as "(Ljava/lang/String;)V".
        /// </summary>
        public string Signature { get; }

        /// <summary>
        /// "GetXHandler" or "GetXHandler:Namespace.Type, Assembly": the static method that gives the
        /// delegate Java calls when managed code implements the method.
        /// </summary>
        public string Connector { get; }

        /// <summary>
        /// True when the Java class already exists, so the managed type only wraps it.
        /// </summary>
        public bool DoNotGenerateAcw { get; set; }
    }
}
