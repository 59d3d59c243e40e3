/*
 * Gathers by reflection the properties, events and methods of a type and of every interface it
 * implements, and formats them as text. The constructor fills plain lists, appends the interface
 * members, then stores them; methods are narrowed to public ones only when enumerated.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    public class QReflectedType
    {
        public Type Type { get; private set; }
        public IEnumerable<PropertyInfo> Properties { get; private set; }
        public IEnumerable<MethodInfo> Methods { get; private set; }
        public IEnumerable<EventInfo> Events { get; private set; }

        public QReflectedType(Type type)
        {
            Type = type;
            var props = type.GetRuntimeProperties().ToList();
            var events = type.GetRuntimeEvents().ToList();
            var methods = type.GetRuntimeMethods().ToList();

            // Workaround: Runtime metadata doesn't seem to reflect inherited types (ITitledView, IContainer, ...)
            ReflectInheritanceMap(type, props, events, methods);

            Properties = props;
            Events = events;
            // Methods is a deferred Where query over the list, so the IsPublic filter runs again
            // on every enumeration; properties and events are kept whatever their visibility.
            Methods = methods.Where(x => x.IsPublic);
        }

        /// <summary>
        /// Calls are compiled away unless the calling build defines DEBUG; the body is empty.
        /// </summary>
        [Conditional("DEBUG")]
        public static void PrintToConsole(Type type)
        {
        }

        /// <summary>
        /// An implemented interface member is a separate PropertyInfo, EventInfo or MethodInfo from
        /// the class member that implements it, and the lists are not deduplicated, so the same
        /// name can appear twice.
        /// </summary>
        private void ReflectInheritanceMap(Type type, List<PropertyInfo> properties, List<EventInfo> events, List<MethodInfo> methods)
        {
            foreach (var inheritedType in type.GetTypeInfo().ImplementedInterfaces)
            {
                properties.AddRange(inheritedType.GetRuntimeProperties());
                events.AddRange(inheritedType.GetRuntimeEvents());
                methods.AddRange(inheritedType.GetRuntimeMethods());
            }
        }

        /// <summary>
        /// Writes the full type name, then three sections; each header line starts with a newline,
        /// giving a blank line before it, and each member follows on its own tab-indented line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(Type.FullName);

            sb.AppendLine("\nProperties");
            foreach (var p in Properties)
                sb.AppendLine("\t " + p);

            sb.AppendLine("\nEvents");
            foreach (var p in Events)
                sb.AppendLine("\t " + p);

            sb.AppendLine("\nMethods");
            foreach (var m in Methods)
                sb.AppendLine("\t " + m);

            return sb.ToString();
        }
    }
}
