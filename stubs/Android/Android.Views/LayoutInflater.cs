// Stands in for Android.Views.LayoutInflater of Xamarin's Mono.Android (android.view.LayoutInflater):
// builds a view tree from one of the app's layout files (Resources/layout/NAME.xml, NAME being the
// layout's field in the app's Resource class). Each element becomes the view class it names (a widget,
// a support-library view, or an app view by its full name), with <include> and <merge> as on Android;
// a view that the file lacks is missing from the tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    [Register("android/view/LayoutInflater", DoNotGenerateAcw = true)]
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly string[] widgetNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();

        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            return (LayoutInflater) context.GetSystemService(Context.LayoutInflaterService);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>
        /// Inflates the layout; with attachToRoot the tree is added to root and root is returned,
        /// otherwise the tree's top view is returned, with root's kind of layout parameters.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            ResourceTable resources = ResourceTable.For(Context);
            XElement element = resources.Load("layout", resource).Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                InflateChildren(element, root, resources);
                return root;
            }
            XmlAttributeSet attrs = new XmlAttributeSet(element);
            View view = CreateView(element, attrs, resources);
            ViewGroup.LayoutParams layoutParams = null;
            if (root != null)
            {
                layoutParams = root.GenerateLayoutParams(attrs);
                if (!attachToRoot)
                {
                    view.LayoutParameters = layoutParams;
                }
            }
            InflateChildren(element, view, resources);
            if (root != null && attachToRoot)
            {
                root.AddView(view, layoutParams);
                return root;
            }
            return view;
        }

        void InflateChildren(XElement element, View parent, ResourceTable resources)
        {
            ViewGroup group = parent as ViewGroup;
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                // Android acts on these tags: requestFocus gives focus to the parent view and tag
                // sets a tag on it. This stub skips them and everything inside them.
                if (name == "requestFocus" || name == "tag")
                {
                    continue;
                }
                if (group == null)
                {
                    throw new InflateException("Error inflating " + name + ": " + parent.GetType().Name + " cannot hold child views.");
                }
                if (name == "merge")
                {
                    throw new InflateException("<merge /> must be the root element");
                }
                if (name == "include")
                {
                    Include(child, group, resources);
                    continue;
                }
                XmlAttributeSet attrs = new XmlAttributeSet(child);
                View view = CreateView(child, attrs, resources);
                ViewGroup.LayoutParams layoutParams = group.GenerateLayoutParams(attrs);
                InflateChildren(child, view, resources);
                group.AddView(view, layoutParams);
            }
        }

        /// <summary>
        /// &lt;include layout="@layout/x"/&gt;: the included layout's views, with the include's id,
        /// visibility and layout size in place of its root's when it gives them.
        /// </summary>
        void Include(XElement include, ViewGroup group, ResourceTable resources)
        {
            string layout = (string) include.Attribute("layout");
            if (layout == null || !layout.StartsWith("@layout/", StringComparison.Ordinal))
            {
                throw new InflateException("You must specify a valid layout reference. The layout ID " + layout + " is not valid.");
            }
            int layoutId = resources.Id("layout", layout.Substring("@layout/".Length));
            XElement element = resources.Load("layout", layoutId).Root;
            if (element.Name.LocalName == "merge")
            {
                InflateChildren(element, group, resources);
                return;
            }
            XmlAttributeSet includeAttrs = new XmlAttributeSet(include);
            XmlAttributeSet attrs = new XmlAttributeSet(element);
            View view = CreateView(element, attrs, resources);
            ViewGroup.LayoutParams layoutParams = group.GenerateLayoutParams(includeAttrs.Get("layout_width") != null && includeAttrs.Get("layout_height") != null ? includeAttrs : attrs);
            InflateChildren(element, view, resources);
            if (includeAttrs.Get("id") != null)
            {
                view.Id = resources.ResolveId(includeAttrs.Get("id"));
            }
            switch (includeAttrs.Get("visibility"))
            {
                case "visible":
                    view.Visibility = ViewStates.Visible;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
            }
            group.AddView(view, layoutParams);
        }

        View CreateView(XElement element, XmlAttributeSet attrs, ResourceTable resources)
        {
            string name = element.Name.LocalName;
            // Android turns a <blink> element into a blinking layout; here that name goes through
            // the class lookup below like any other.
            if (name == "view")
            {
                name = attrs.Get("class");
            }
            Type type = ViewType(name);
            if (type == null)
            {
                throw new InflateException("Binary XML file: Error inflating class " + name + ": no such view class.");
            }
            View view;
            try
            {
                ConstructorInfo withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                if (withAttributes != null)
                {
                    view = (View) withAttributes.Invoke(new object[] { Context, attrs });
                }
                else
                {
                    // Android requires the (Context, IAttributeSet) constructor and fails without
                    // it. This stub falls back to a (Context) constructor, so such a view gets its
                    // XML attributes only from ApplyAttributes below.
                    ConstructorInfo plain = type.GetConstructor(new[] { typeof(Context) });
                    if (plain == null)
                    {
                        throw new InflateException("Binary XML file: Error inflating class " + name + ": it has no (Context, IAttributeSet) or (Context) constructor.");
                    }
                    view = (View) plain.Invoke(new object[] { Context });
                }
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Binary XML file: Error inflating class " + name, e.InnerException);
            }
            view.ApplyAttributes(attrs, resources);
            return view;
        }

        /// <summary>
        /// The view class an element names: "TextView" is a widget (Android.Widget, Android.Views,
        /// Android.Webkit); a dotted name such as "android.support.v7.widget.Toolbar" or an app view's
        /// full name is matched, without regard to case, against the loaded types.
        /// </summary>
        static Type ViewType(string name)
        {
            lock (viewTypes)
            {
                Type type;
                if (viewTypes.TryGetValue(name, out type))
                {
                    return type;
                }
                if (name.IndexOf('.') < 0)
                {
                    // Android's phone inflater tries the android.widget., android.webkit. and
                    // android.app. prefixes and then android.view.; this stub tries only the
                    // Widget, Views and Webkit namespaces of its own assembly.
                    type = widgetNamespaces.Select(prefix => typeof(View).Assembly.GetType(prefix + name, false)).FirstOrDefault(t => t != null);
                }
                else
                {
                    // Android loads a dotted name as an exact Java class name. This stub instead
                    // compares the name, ignoring case, with the .NET full names of View
                    // subclasses in every loaded non-dynamic assembly, and takes the first match.
                    // Only found types are cached, so an unknown name is scanned again each time.
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assembly.IsDynamic)
                        {
                            continue;
                        }
                        try
                        {
                            type = assembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t));
                        }
                        catch (ReflectionTypeLoadException)
                        {
                            type = null;
                        }
                        if (type != null)
                        {
                            break;
                        }
                    }
                }
                if (type == null || !typeof(View).IsAssignableFrom(type))
                {
                    return null;
                }
                viewTypes[name] = type;
                return type;
            }
        }
    }
}
