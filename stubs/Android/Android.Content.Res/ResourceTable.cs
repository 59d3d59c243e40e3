// Part of the Android stand-in (no counterpart in Mono.Android, where the build compiles resources into
// the package): the app's resources as a Xamarin project keeps them. The app's Resource class
// (Resource.designer.cs) gives each resource its id; the files are read from the app's Resources folder
// (layout/NAME.xml, menu/NAME.xml, values/*.xml), which the host names (Device.ResourcesDirectory).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Host;

namespace Android.Content.Res
{
    internal sealed class ResourceTable
    {
        internal static readonly XNamespace AndroidNamespace = "http://schemas.android.com/apk/res/android";

        static readonly Dictionary<Assembly, ResourceTable> tables = new Dictionary<Assembly, ResourceTable>();
        static readonly Dictionary<string, int> generatedIds = new Dictionary<string, int>();

        readonly Dictionary<string, Dictionary<string, int>> idsByKind = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<int, string> names = new Dictionary<int, string>();
        Dictionary<string, string> strings;

        ResourceTable(Type resourceClass)
        {
            if (resourceClass != null)
            {
                foreach (Type kind in resourceClass.GetNestedTypes())
                {
                    Dictionary<string, int> ids = new Dictionary<string, int>();
                    foreach (FieldInfo field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (field.FieldType == typeof(int))
                        {
                            int value = (int) field.GetValue(null);
                            ids[field.Name] = value;
                            if (!names.ContainsKey(value))
                            {
                                names[value] = field.Name;
                            }
                        }
                    }
                    idsByKind[kind.Name] = ids;
                }
            }
        }

        /// <summary>
        /// The resources of the app a context belongs to: the Resource class of the context's own
        /// assembly, else the first app assembly that has one.
        /// </summary>
        public static ResourceTable For(Context context)
        {
            Assembly assembly = context != null ? context.GetType().Assembly : null;
            lock (tables)
            {
                ResourceTable table;
                if (assembly != null && tables.TryGetValue(assembly, out table))
                {
                    return table;
                }
                Type resourceClass = assembly != null ? FindResourceClass(assembly) : null;
                if (resourceClass == null)
                {
                    foreach (Assembly candidate in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        resourceClass = FindResourceClass(candidate);
                        if (resourceClass != null)
                        {
                            break;
                        }
                    }
                }
                table = new ResourceTable(resourceClass);
                if (assembly != null)
                {
                    tables[assembly] = table;
                }
                return table;
            }
        }

        static Type FindResourceClass(Assembly assembly)
        {
            if (assembly == typeof(ResourceTable).Assembly || assembly.IsDynamic)
            {
                return null;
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
            return types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Layout") != null);
        }

        /// <summary>
        /// The Resource class's nested class for a kind of resource reference ("id" -> Id, "dimen" ->
        /// Dimension, "attr" -> Attribute).
        /// </summary>
        static string KindClass(string kind)
        {
            switch (kind)
            {
                case "dimen":
                    return "Dimension";
                case "attr":
                    return "Attribute";
                default:
                    return char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            }
        }

        public int Id(string kind, string name)
        {
            Dictionary<string, int> ids;
            int value;
            if (idsByKind.TryGetValue(KindClass(kind), out ids) && ids.TryGetValue(name, out value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// The name of a resource id (an app id, or an android: id), or null.
        /// </summary>
        public string Name(int id)
        {
            string name;
            if (names.TryGetValue(id, out name))
            {
                return name;
            }
            foreach (FieldInfo field in typeof(Android.Resource.Id).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if ((int) field.GetValue(null) == id)
                {
                    return "android:" + field.Name;
                }
            }
            lock (generatedIds)
            {
                foreach (KeyValuePair<string, int> pair in generatedIds)
                {
                    if (pair.Value == id)
                    {
                        return pair.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves "@id/x", "@+id/x" and "@android:id/x" to an id. An id that a layout declares but the
        /// Resource class lacks gets an id of its own, as the build would give it.
        /// </summary>
        public int ResolveId(string reference)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return 0;
            }
            string name = reference.Substring(reference.IndexOf('/') + 1);
            if (reference.StartsWith("@android:", StringComparison.Ordinal))
            {
                string pascal = string.Concat(name.Split('_').Select(part => part.Length == 0 ? part : char.ToUpperInvariant(part[0]) + part.Substring(1)));
                FieldInfo field = typeof(Android.Resource.Id).GetField(pascal, BindingFlags.Public | BindingFlags.Static);
                if (field != null)
                {
                    return (int) field.GetValue(null);
                }
            }
            int id = Id("id", name);
            if (id != 0)
            {
                return id;
            }
            return GeneratedId(name);
        }

        /// <summary>
        /// The id that the stand-in gives an id name the app's Resource class lacks (one of a layout, or
        /// of a library's own views), the same for the same name.
        /// </summary>
        public static int GeneratedId(string name)
        {
            lock (generatedIds)
            {
                int id;
                if (!generatedIds.TryGetValue(name, out id))
                {
                    id = Android.Views.View.GenerateViewId();
                    generatedIds[name] = id;
                }
                return id;
            }
        }

        /// <summary>
        /// Resolves "@string/x" from the app's values files; any other text is returned as it is.
        /// </summary>
        public string ResolveText(string value)
        {
            if (value == null || !value.StartsWith("@string/", StringComparison.Ordinal))
            {
                return value;
            }
            string text;
            return Strings().TryGetValue(value.Substring("@string/".Length), out text) ? text : value;
        }

        Dictionary<string, string> Strings()
        {
            lock (this)
            {
                if (strings == null)
                {
                    strings = new Dictionary<string, string>();
                    string folder = Path.Combine(Device.ResourcesDirectory, "values");
                    if (Directory.Exists(folder))
                    {
                        foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                        {
                            foreach (XElement element in XDocument.Load(file).Root.Elements("string"))
                            {
                                strings[(string) element.Attribute("name")] = element.Value.Replace("\\'", "'").Replace("\\n", "\n");
                            }
                        }
                    }
                }
                return strings;
            }
        }

        /// <summary>
        /// The text of a value resource of the app's values files (kind "color", "dimen" …), named
        /// by its id in the Resource class, with a reference to another value ("@color/x") followed;
        /// null when the app has none.
        /// </summary>
        public string Value(string kind, int id)
        {
            Dictionary<string, int> ids;
            string name = null;
            if (idsByKind.TryGetValue(KindClass(kind), out ids))
            {
                name = ids.Where(pair => pair.Value == id).Select(pair => pair.Key).FirstOrDefault();
            }
            return name != null ? Value(kind, name) : null;
        }

        string Value(string kind, string name)
        {
            string folder = Path.Combine(Device.ResourcesDirectory, "values");
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                foreach (XElement element in XDocument.Load(file).Root.Elements(kind))
                {
                    if ((string) element.Attribute("name") == name)
                    {
                        string value = element.Value.Trim();
                        string reference = "@" + kind + "/";
                        return value.StartsWith(reference, StringComparison.Ordinal) ? Value(kind, value.Substring(reference.Length)) : value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the XML file of a layout or menu resource, named by its id in the Resource class.
        /// </summary>
        public XDocument Load(string kind, int id)
        {
            Dictionary<string, int> ids;
            string name = null;
            if (idsByKind.TryGetValue(KindClass(kind), out ids))
            {
                name = ids.Where(pair => pair.Value == id).Select(pair => pair.Key).FirstOrDefault();
            }
            if (name == null)
            {
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture) + " is not a " + kind + " resource.");
            }
            string path = Path.Combine(Device.ResourcesDirectory, kind, name + ".xml");
            if (!File.Exists(path))
            {
                throw new Resources.NotFoundException("File res/" + kind + "/" + name + ".xml from " + kind + " resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture) + " not found.");
            }
            return XDocument.Load(path);
        }
    }
}
