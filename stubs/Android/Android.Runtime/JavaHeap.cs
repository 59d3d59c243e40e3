// Part of the stand-in's JNI layer (no counterpart in Mono.Android): the Java side of the process. It keeps
// the JNI reference table (handle -> Java object), the Java classes, the method ids, and sends a Java
// method call either to a Java-side class of the stand-in ([JavaMethod]) or, for a Java object whose
// methods managed code implements, to the callback that the method's [Register] connector names, the
// way Java calls into a Xamarin app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Java.Interop;

namespace Android.Runtime
{
    internal static class JavaHeap
    {
        /// <summary>
        /// The value passed as the JNIEnv* argument of callbacks; the callbacks only hand it back to
        /// Java.Lang.Object.GetObject, which does not need it.
        /// </summary>
        internal static readonly IntPtr EnvironmentPointer = new IntPtr(1);

        static readonly object sync = new object();
        static readonly Dictionary<IntPtr, JavaObject> references = new Dictionary<IntPtr, JavaObject>();
        static long nextReference = 0x1000;

        static readonly Dictionary<string, JavaClass> classes = new Dictionary<string, JavaClass>();
        static readonly Dictionary<Type, JavaClass> implementationClasses = new Dictionary<Type, JavaClass>();
        static readonly Dictionary<Type, JavaClass> managedClasses = new Dictionary<Type, JavaClass>();

        static readonly Dictionary<string, IntPtr> methodIds = new Dictionary<string, IntPtr>();
        static readonly List<string[]> methods = new List<string[]>();

        static readonly Dictionary<string, MethodInfo> javaMethods = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<string, Delegate> callbacks = new Dictionary<string, Delegate>();

        static readonly HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();
        static readonly Dictionary<string, Type> registeredTypes = new Dictionary<string, Type>();
        static readonly Dictionary<string, Type> bindingTypes = new Dictionary<string, Type>();

        static JavaHeap()
        {
            classes["java/lang/Object"] = new JavaClass("java/lang/Object", null, null, null);
            foreach (Type type in typeof(JavaHeap).Assembly.GetTypes())
            {
                if (type.GetCustomAttribute<JavaClassAttribute>() != null)
                {
                    ClassOfImplementation(type);
                }
            }
        }

        #region References

        /// <summary>
        /// JNI frees the local references that a native method received or made when that method
        /// returns. This stub has no such frame, so a local reference stays in the table until
        /// DeleteRef removes it, exactly as a global one does.
        /// </summary>
        public static IntPtr NewLocalRef(JavaObject value)
        {
            return NewRef(value);
        }

        public static IntPtr NewGlobalRef(JavaObject value)
        {
            return NewRef(value);
        }

        static IntPtr NewRef(JavaObject value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }
            lock (sync)
            {
                IntPtr handle = new IntPtr(nextReference);
                nextReference += 8;
                references.Add(handle, value);
                return handle;
            }
        }

        public static void DeleteRef(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            lock (sync)
            {
                references.Remove(handle);
            }
        }

        /// <summary>
        /// The Java object a reference points at; null for a null reference. A reference that was
        /// deleted or never made is an error, as it is in JNI.
        /// </summary>
        public static JavaObject Deref(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            lock (sync)
            {
                JavaObject value;
                if (!references.TryGetValue(handle, out value))
                {
                    throw new ArgumentException("Invalid JNI reference 0x" + handle.ToString("x"), nameof(handle));
                }
                return value;
            }
        }

        #endregion

        #region Classes

        /// <summary>
        /// The Java class with this JNI name: a class the stand-in implements, the Java half of a managed
        /// type registered under the name, or else a class known by its name only.
        /// </summary>
        public static JavaClass FindClass(string name)
        {
            lock (sync)
            {
                JavaClass known;
                if (classes.TryGetValue(name, out known))
                {
                    return known;
                }
            }
            Type managed = RegisteredType(name);
            if (managed != null)
            {
                return ClassOfManaged(managed);
            }
            lock (sync)
            {
                JavaClass known;
                if (!classes.TryGetValue(name, out known))
                {
                    // JNI's FindClass raises NoClassDefFoundError and returns null for a class it
                    // cannot load. Here any unknown name gets a new class with java/lang/Object as
                    // superclass and no interfaces. That class is stored, so later lookups of the
                    // name return the same object.
                    known = new JavaClass(name, classes["java/lang/Object"], null, null);
                    classes[name] = known;
                }
                return known;
            }
        }

        /// <summary>
        /// The Java class that a [JavaClass] type of the stand-in implements.
        /// </summary>
        public static JavaClass ClassOfImplementation(Type type)
        {
            lock (sync)
            {
                JavaClass known;
                if (implementationClasses.TryGetValue(type, out known))
                {
                    return known;
                }
                JavaClassAttribute attribute = type.GetCustomAttribute<JavaClassAttribute>();
                if (attribute == null)
                {
                    throw new InvalidOperationException(type + " names no Java class.");
                }
                JavaClass super = type.BaseType != typeof(JavaObject) ? ClassOfImplementation(type.BaseType) : classes["java/lang/Object"];
                known = new JavaClass(attribute.Name, super, attribute.Interfaces, type);
                implementationClasses[type] = known;
                classes[attribute.Name] = known;
                return known;
            }
        }

        /// <summary>
        /// The Java class of a managed type: its own [Register] name (or, for an app type, one made from
        /// its namespace and name), its base type's class as superclass, and the Java interfaces it
        /// implements.
        /// </summary>
        public static JavaClass ClassOfManaged(Type type)
        {
            lock (sync)
            {
                JavaClass known;
                if (managedClasses.TryGetValue(type, out known))
                {
                    return known;
                }
                RegisterAttribute register = type.GetCustomAttribute<RegisterAttribute>(false);
                string name = register != null ? register.Name : (type.Namespace ?? string.Empty).ToLowerInvariant().Replace('.', '/') + "/" + type.Name.Replace('`', '_');
                if (!classes.TryGetValue(name, out known))
                {
                    JavaClass super = null;
                    if (type != typeof(Java.Lang.Object))
                    {
                        super = typeof(Java.Lang.Object).IsAssignableFrom(type.BaseType) ? ClassOfManaged(type.BaseType) : classes["java/lang/Object"];
                    }
                    List<string> interfaces = new List<string>();
                    foreach (Type implemented in type.GetInterfaces())
                    {
                        RegisterAttribute javaInterface = implemented.GetCustomAttribute<RegisterAttribute>(false);
                        if (javaInterface != null)
                        {
                            interfaces.Add(javaInterface.Name);
                        }
                    }
                    known = new JavaClass(name, super, interfaces, null);
                    classes[name] = known;
                }
                managedClasses[type] = known;
                return known;
            }
        }

        public static bool IsInstanceOf(JavaObject value, JavaClass javaClass)
        {
            if (value.Class.IsAssignableTo(javaClass.Name))
            {
                return true;
            }
            return value.Peer != null && ClassOfManaged(value.Peer.GetType()).IsAssignableTo(javaClass.Name);
        }

        /// <summary>
        /// A managed type whose [Register] names this Java class, if any; types that only wrap an
        /// existing Java class come second.
        /// </summary>
        static Type RegisteredType(string name)
        {
            ScanAssemblies();
            lock (sync)
            {
                Type type;
                if (registeredTypes.TryGetValue(name, out type))
                {
                    return type;
                }
                return null;
            }
        }

        /// <summary>
        /// The managed type that wraps instances of this Java class (a binding class or an Android
        /// stand-in class), if any.
        /// </summary>
        static Type BindingType(string name)
        {
            ScanAssemblies();
            lock (sync)
            {
                Type type;
                if (bindingTypes.TryGetValue(name, out type))
                {
                    return type;
                }
                return null;
            }
        }

        static void ScanAssemblies()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                lock (sync)
                {
                    if (!scannedAssemblies.Add(assembly))
                    {
                        continue;
                    }
                }
                if (assembly.IsDynamic)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    RegisterAttribute register;
                    try
                    {
                        register = type.GetCustomAttribute<RegisterAttribute>(false);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (register == null || type.IsGenericTypeDefinition)
                    {
                        continue;
                    }
                    lock (sync)
                    {
                        Type existing;
                        if (!registeredTypes.TryGetValue(register.Name, out existing) || (existing.IsInterface && !type.IsInterface) || (IsWrapper(existing) && !IsWrapper(type)))
                        {
                            registeredTypes[register.Name] = type;
                        }
                        if (register.DoNotGenerateAcw && !type.IsInterface && !bindingTypes.ContainsKey(register.Name))
                        {
                            bindingTypes[register.Name] = type;
                        }
                    }
                }
            }
        }

        static bool IsWrapper(Type type)
        {
            RegisterAttribute register = type.GetCustomAttribute<RegisterAttribute>(false);
            return register != null && register.DoNotGenerateAcw;
        }

        #endregion

        #region Wrappers

        /// <summary>
        /// The managed type to wrap a Java object in when it has no managed peer of the requested type:
        /// the binding class of its Java class (or of a superclass), else the invoker of a requested
        /// interface, else the requested type itself.
        /// </summary>
        public static Type WrapperType(JavaClass javaClass, Type requested)
        {
            for (JavaClass current = javaClass; current != null; current = current.Super)
            {
                Type bound = BindingType(current.Name);
                if (bound != null && requested.IsAssignableFrom(bound))
                {
                    return bound;
                }
            }
            if (requested.IsInterface || requested.IsAbstract)
            {
                RegisterAttribute register = requested.GetCustomAttribute<RegisterAttribute>(false);
                string invokerName = register != null && !string.IsNullOrEmpty(register.Connector) ? register.Connector : requested.FullName + "Invoker";
                Type invoker = ResolveType(invokerName, requested.Assembly);
                if (invoker != null)
                {
                    return invoker;
                }
                throw new InvalidCastException("No managed type wraps " + javaClass.Name + " as " + requested + ".");
            }
            return requested;
        }

        public static Java.Lang.Object CreateWrapper(Type type, IntPtr handle, JniHandleOwnership transfer)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
            if (constructor == null)
            {
                throw new NotSupportedException(type + " has no (IntPtr, JniHandleOwnership) constructor to wrap a Java object.");
            }
            try
            {
                return (Java.Lang.Object) constructor.Invoke(new object[] { handle, transfer });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// The managed value of a Java value, for a managed parameter or list element of this type.
        /// </summary>
        public static object ToManaged(object javaValue, Type type)
        {
            JavaObject value = javaValue as JavaObject;
            if (value == null)
            {
                return javaValue;
            }
            if (type == typeof(string))
            {
                return ((JavaString) value).Value;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value.Peer != null && type.IsInstanceOfType(value.Peer))
            {
                return value.Peer;
            }
            IntPtr local = NewLocalRef(value);
            return Java.Lang.Object.GetObject(local, JniHandleOwnership.TransferLocalRef, type);
        }

        /// <summary>
        /// The Java value of a managed value: strings become java.lang.String, managed peers their Java
        /// half.
        /// </summary>
        public static object ToJava(object managedValue)
        {
            string text = managedValue as string;
            if (text != null)
            {
                return new JavaString(text);
            }
            IJavaObject peer = managedValue as IJavaObject;
            if (peer != null)
            {
                return Deref(peer.Handle);
            }
            return managedValue;
        }

        #endregion

        #region Calls

        /// <summary>
        /// JNI's GetMethodID takes the class and raises NoSuchMethodError when the class lacks the
        /// method. Here the id depends only on name and signature and is never refused. Ids count
        /// from 1 in order of first request: the first new pair gets 1, the next 2, and a repeated
        /// pair gets its old id. A method the target lacks therefore only shows up when Invoke
        /// throws.
        /// </summary>
        public static IntPtr MethodId(string name, string signature)
        {
            lock (sync)
            {
                string key = name + signature;
                IntPtr id;
                if (!methodIds.TryGetValue(key, out id))
                {
                    methods.Add(new[] { name, signature });
                    id = new IntPtr(methods.Count);
                    methodIds[key] = id;
                }
                return id;
            }
        }

        public static string[] Method(IntPtr methodId)
        {
            lock (sync)
            {
                int index = (int) methodId - 1;
                if (index < 0 || index >= methods.Count)
                {
                    throw new ArgumentException("Invalid method id.", nameof(methodId));
                }
                return methods[index];
            }
        }

        /// <summary>
        /// Reads the arguments of a call from a jvalue array (JValue or JniArgumentValue, which share
        /// their layout) as the signature types them: Java objects for references, boxed primitives
        /// otherwise.
        /// </summary>
        public static unsafe object[] ReadArguments(string signature, IntPtr parameters)
        {
            List<char> kinds = JavaSignature.ParameterKinds(signature);
            object[] arguments = new object[kinds.Count];
            JniArgumentValue* values = (JniArgumentValue*) parameters;
            for (int i = 0; i < kinds.Count; i++)
            {
                switch (kinds[i])
                {
                    case 'Z': arguments[i] = values[i].z; break;
                    case 'B': arguments[i] = values[i].b; break;
                    case 'C': arguments[i] = values[i].c; break;
                    case 'S': arguments[i] = values[i].s; break;
                    case 'I': arguments[i] = values[i].i; break;
                    case 'J': arguments[i] = values[i].j; break;
                    case 'F': arguments[i] = values[i].f; break;
                    case 'D': arguments[i] = values[i].d; break;
                    default: arguments[i] = Deref(values[i].l); break;
                }
            }
            return arguments;
        }

        /// <summary>
        /// Calls a Java method on a Java object, virtually, and gives back its Java result (a Java
        /// object, a boxed primitive, or null for void).
        /// </summary>
        public static object Invoke(JavaObject target, string name, string signature, params object[] arguments)
        {
            if (target == null)
            {
                // A null receiver in Java raises java.lang.NullPointerException inside the Java
                // world. Here it is a managed NullReferenceException thrown straight to the
                // caller.
                throw new NullReferenceException("Attempt to invoke " + name + signature + " on a null object reference.");
            }
            MethodInfo javaMethod = FindJavaMethod(target.GetType(), name, signature);
            if (javaMethod != null)
            {
                ParameterInfo[] parameters = javaMethod.GetParameters();
                object[] managedArguments = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    managedArguments[i] = ToManaged(arguments[i], parameters[i].ParameterType);
                }
                object result;
                try
                {
                    result = javaMethod.Invoke(target, managedArguments);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                return ToJava(result);
            }
            if (target.GetType() == typeof(JavaObject) && target.Peer != null)
            {
                return InvokeManaged(target, name, signature, arguments);
            }
            throw new MissingMethodException(target.Class.Name.Replace('/', '.'), name + signature);
        }

        /// <summary>
        /// The [JavaMethod] of a Java-side class (or of its base classes) with this name and signature.
        /// </summary>
        public static MethodInfo FindJavaMethod(Type type, string name, string signature)
        {
            string key = type.FullName + "|" + name + signature;
            lock (sync)
            {
                MethodInfo found;
                if (javaMethods.TryGetValue(key, out found))
                {
                    return found;
                }
            }
            MethodInfo match = null;
            for (Type current = type; current != null && match == null; current = current.BaseType)
            {
                foreach (MethodInfo method in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    JavaMethodAttribute attribute = method.GetCustomAttribute<JavaMethodAttribute>();
                    if (attribute != null && attribute.Name == name && attribute.Signature == signature)
                    {
                        match = method;
                        break;
                    }
                }
            }
            lock (sync)
            {
                javaMethods[key] = match;
            }
            return match;
        }

        /// <summary>
        /// Java calling a method that managed code implements: the [Register] of the method (on the
        /// peer's type, its base types or its interfaces) names the connector that gives the callback,
        /// which gets JNI references for its arguments, as on a device.
        /// </summary>
        static object InvokeManaged(JavaObject target, string name, string signature, object[] arguments)
        {
            Type peerType = target.Peer.GetType();
            if (IsWrapper(peerType))
            {
                throw new MissingMethodException(target.Class.Name.Replace('/', '.'), name + signature);
            }
            Delegate callback = FindCallback(peerType, name, signature);
            if (callback == null)
            {
                throw new MissingMethodException(peerType.FullName, name + signature);
            }
            List<IntPtr> locals = new List<IntPtr>();
            try
            {
                object[] callbackArguments = new object[arguments.Length + 2];
                callbackArguments[0] = EnvironmentPointer;
                callbackArguments[1] = NewLocalRef(target);
                locals.Add((IntPtr) callbackArguments[1]);
                for (int i = 0; i < arguments.Length; i++)
                {
                    JavaObject reference = arguments[i] as JavaObject;
                    if (reference != null || arguments[i] == null)
                    {
                        IntPtr local = NewLocalRef(reference);
                        locals.Add(local);
                        callbackArguments[i + 2] = local;
                    }
                    else
                    {
                        callbackArguments[i + 2] = arguments[i];
                    }
                }
                object result;
                try
                {
                    result = callback.DynamicInvoke(callbackArguments);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                if (JavaSignature.ReturnsReference(signature))
                {
                    IntPtr returned = (IntPtr) result;
                    JavaObject value = Deref(returned);
                    DeleteRef(returned);
                    return value;
                }
                return result;
            }
            finally
            {
                // On a device the references handed to a callback are local to that JNI call and
                // go away when it returns. This stub has no call frame, so the finally block
                // deletes every reference it made for the callback, whether the callback returned
                // or threw.
                foreach (IntPtr local in locals)
                {
                    DeleteRef(local);
                }
            }
        }

        static Delegate FindCallback(Type peerType, string name, string signature)
        {
            string key = peerType.AssemblyQualifiedName + "|" + name + signature;
            lock (sync)
            {
                Delegate found;
                if (callbacks.TryGetValue(key, out found))
                {
                    return found;
                }
            }
            List<Type> candidates = new List<Type>();
            for (Type current = peerType; current != null; current = current.BaseType)
            {
                candidates.Add(current);
            }
            candidates.AddRange(peerType.GetInterfaces());
            Delegate callback = null;
            foreach (Type candidate in candidates)
            {
                foreach (MethodInfo method in candidate.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RegisterAttribute register = method.GetCustomAttribute<RegisterAttribute>(false);
                    if (register == null || register.Name != name || register.Signature != signature || string.IsNullOrEmpty(register.Connector))
                    {
                        continue;
                    }
                    callback = Connect(register.Connector, candidate);
                    break;
                }
                if (callback != null)
                {
                    break;
                }
            }
            lock (sync)
            {
                callbacks[key] = callback;
            }
            return callback;
        }

        /// <summary>
        /// Runs a connector ("GetXHandler" on the declaring type, or "GetXHandler:Type, Assembly").
        /// </summary>
        static Delegate Connect(string connector, Type declaringType)
        {
            string methodName = connector;
            Type handlerType = declaringType;
            int colon = connector.IndexOf(':');
            if (colon >= 0)
            {
                methodName = connector.Substring(0, colon);
                string typeName = connector.Substring(colon + 1);
                int comma = typeName.IndexOf(',');
                if (comma >= 0)
                {
                    typeName = typeName.Substring(0, comma);
                }
                handlerType = ResolveType(typeName.Trim(), declaringType.Assembly);
                if (handlerType == null)
                {
                    throw new TypeLoadException("Connector type " + typeName + " not found.");
                }
            }
            MethodInfo getHandler = handlerType.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (getHandler == null)
            {
                throw new MissingMethodException(handlerType.FullName, methodName);
            }
            return (Delegate) getHandler.Invoke(null, null);
        }

        static Type ResolveType(string fullName, Assembly first)
        {
            Type type = first.GetType(fullName, false);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        #endregion
    }
}
