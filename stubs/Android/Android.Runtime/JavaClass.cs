// Part of the stand-in's JNI layer (no counterpart in Mono.Android): a Java class, with its superclass
// and interfaces, as JNIEnv.IsInstanceOf and class lookups need it.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    internal sealed class JavaClass
    {
        JavaClassObject classObject;
        IntPtr classHandle;

        public JavaClass(string name, JavaClass super, IEnumerable<string> interfaces, Type implementation)
        {
            Name = name;
            Super = super;
            Interfaces = new List<string>(interfaces ?? new string[0]);
            Implementation = implementation;
        }

        /// <summary>
        /// The JNI name, such as "com/tortevio/countrypicker/CountryPicker$Builder".
        /// </summary>
        public string Name { get; }

        public JavaClass Super { get; }

        public List<string> Interfaces { get; }

        /// <summary>
        /// The Java-side class that stands in for this Java class, or null when the class is the Java
        /// half of a managed type.
        /// </summary>
        public Type Implementation { get; }

        /// <summary>
        /// The java.lang.Class object of this class.
        /// </summary>
        public JavaClassObject ClassObject
        {
            get
            {
                lock (this)
                {
                    if (classObject == null)
                    {
                        classObject = new JavaClassObject(this);
                    }
                    return classObject;
                }
            }
        }

        /// <summary>
        /// A global reference to this class's class object, kept for the life of the process.
        /// </summary>
        public IntPtr ClassHandle
        {
            get
            {
                lock (this)
                {
                    if (classHandle == IntPtr.Zero)
                    {
                        classHandle = JavaHeap.NewGlobalRef(ClassObject);
                    }
                    return classHandle;
                }
            }
        }

        /// <summary>
        /// Allocates an instance without running a constructor.
        /// </summary>
        public JavaObject Allocate()
        {
            if (Implementation != null)
            {
                return (JavaObject) Activator.CreateInstance(Implementation, true);
            }
            return new JavaObject(this);
        }

        public bool IsAssignableTo(string name)
        {
            if (name == "java/lang/Object")
            {
                return true;
            }
            for (JavaClass current = this; current != null; current = current.Super)
            {
                if (current.Name == name || current.Interfaces.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
