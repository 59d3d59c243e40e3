/*
 * The constructor rejects non-interfaces. It then gathers runtime properties, events and methods
 * from the type and from every interface it extends. From these it keeps properties marked
 * QBindingPropertyAttribute. It also pairs each event marked QBindingEventAttribute with a method
 * whose QBindingDelegateAttribute names the same event, sorting each pair by direction into
 * ModelEvents or ViewEvents. The three lists must exist before the Process calls, because those
 * calls append to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Collects binding type information via reflection by introspecting the
    /// given type for any attributed (annotated) properties, events and delegates.
    /// The type given must be an interface.
    /// </summary>
    public class QBindingType
    {
        public Type Type { get; private set; }
        /// <summary>
        /// A property is added once for each QBindingPropertyAttribute it carries.
        /// </summary>
        public List<PropertyInfo> Properties { get; private set; }
        
        public List<Tuple<EventInfo, MethodInfo>> ModelEvents { get; private set; }
        public List<Tuple<EventInfo, MethodInfo>> ViewEvents { get; private set; }

        public QBindingType(Type type)
        {
            ValidateType(type);
            Type = type;
            Properties = new List<PropertyInfo>();
            ModelEvents = new List<Tuple<EventInfo, MethodInfo>>();
            ViewEvents = new List<Tuple<EventInfo, MethodInfo>>();
            // On an interface, these calls return only members it declares itself, not inherited
            // interface members, hence the extra pass below.
            var properties = type.GetRuntimeProperties().ToList();
            var events = type.GetRuntimeEvents().ToList();
            var methods = type.GetRuntimeMethods().ToList();
            // Runs before the Process calls, so inherited members are filtered and paired like the
            // interface's own.
            ReflectInheritanceMap(type, properties, events, methods);
            ProcessProperties(properties);
            ProcessEventsAndDelegates(events, methods);
        }

        private void ValidateType(Type type)
        {
            if (!type.GetTypeInfo().IsInterface)
                throw new QException("This class was designed to build binding type information for interfaces only!");
        }

        private void ReflectInheritanceMap(Type type, List<PropertyInfo> properties, List<EventInfo> events, List<MethodInfo> methods)
        {
            // ImplementedInterfaces already lists every ancestor interface, so no recursion is
            // needed. Ancestor members are appended after the type's own.
            foreach (var member in type.GetTypeInfo().ImplementedInterfaces)
            {
                properties.AddRange(member.GetRuntimeProperties());
                events.AddRange(member.GetRuntimeEvents());
                methods.AddRange(member.GetRuntimeMethods());
            }
        }

        private void ProcessProperties(IEnumerable<PropertyInfo> properties)
        {
            foreach (var p in properties)
            foreach (var a in p.CustomAttributes)
            if (a.AttributeType == typeof(QBindingPropertyAttribute))
                Properties.Add(p);
        }

        private void ProcessEventsAndDelegates(IEnumerable<EventInfo> events, IEnumerable<MethodInfo> methods)
        {
            foreach (var e in events)
            foreach (var ea in e.CustomAttributes)
            if (ea.AttributeType == typeof(QBindingEventAttribute))
            {
                // The event name is the attribute's first constructor argument.
                var name = QBindingAttributeHelper.GetBindingEventName(ea);
                var delegateMethod = FindCorrespondingDelegate(name, methods);

                // An attributed event with no matching delegate is dropped without any error.
                if (delegateMethod != null)
                {
                    var tuple = new Tuple<EventInfo, MethodInfo>(e, delegateMethod);
                    // A direction outside the three cases adds nothing.
                    switch (QBindingAttributeHelper.GetBindingDirection<QBindingEventAttribute>(ea))
                    {
                        case QBindingDirection.ModelToView:
                            ModelEvents.Add(tuple);
                            break;
                        case QBindingDirection.ViewToModel:
                            ViewEvents.Add(tuple);
                            break;
                        // The same tuple goes into both lists.
                        case QBindingDirection.TwoWay:
                            ModelEvents.Add(tuple);
                            ViewEvents.Add(tuple);
                            break;
                    }
                }
            }
        }

        private MethodInfo FindCorrespondingDelegate(string eventName, IEnumerable<MethodInfo> methods)
        {
            // The first match wins, and the type's own methods come before inherited ones. A
            // delegate attribute whose event name is not its first constructor argument never
            // matches.
            foreach (var m in methods)
            foreach (var a in m.CustomAttributes)
            if (a.AttributeType == typeof(QBindingDelegateAttribute))
            if (eventName == QBindingAttributeHelper.GetBindingEventName(a)) return m;
            return null;
        }

        private static class QBindingAttributeHelper
        {
            public static QBindingDirection GetBindingDirection<T>(CustomAttributeData reflectionAttribute) where T : QBindingAttribute
            {
                // Only constructor arguments are read, so the direction must be passed
                // positionally: index 0 for a property attribute, index 1 for an event attribute
                // (after the name).
                if (typeof(T) == typeof(QBindingPropertyAttribute))
                    return (QBindingDirection)reflectionAttribute.ConstructorArguments[0].Value;
                if (typeof(T) == typeof(QBindingEventAttribute))
                    return (QBindingDirection)reflectionAttribute.ConstructorArguments[1].Value;
                // Any other attribute type, including QBindingDelegateAttribute, throws.
                throw new QException($"Unsupported QBindingAttribute type: {typeof(T)}");
            }
            
            public static string GetBindingEventName(CustomAttributeData reflectionAttribute)
                => (string)reflectionAttribute.ConstructorArguments[0].Value;
        }
    }
}
