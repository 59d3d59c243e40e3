// Stands in for Android.Views.MenuInflater of Xamarin's Mono.Android (android.view.MenuInflater): adds
// the items of one of the app's menu files (Resources/menu/NAME.xml) to a menu.
using System.Globalization;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    [Register("android/view/MenuInflater", DoNotGenerateAcw = true)]
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        public MenuInflater(Context context)
        {
            this.context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            ResourceTable resources = ResourceTable.For(context);
            AddItems(resources.Load("menu", menuRes).Root, menu, resources);
        }

        static void AddItems(XElement element, IMenu menu, ResourceTable resources)
        {
            foreach (XElement child in element.Elements())
            {
                // Android applies a group's own id, visible, enabled and checkableBehavior to its
                // items; here only the group's children are read.
                if (child.Name.LocalName == "group")
                {
                    AddItems(child, menu, resources);
                    continue;
                }
                if (child.Name.LocalName != "item")
                {
                    continue;
                }
                // An item's checkable, checked and icon attributes and a nested <menu> submenu,
                // all used by Android, are ignored here.
                XmlAttributeSet attrs = new XmlAttributeSet(child);
                int order = 0;
                if (attrs.Get("orderInCategory") != null)
                {
                    order = int.Parse(attrs.Get("orderInCategory"), CultureInfo.InvariantCulture);
                }
                IMenuItem item = menu.Add(0, resources.ResolveId(attrs.Get("id")), order, resources.ResolveText(attrs.Get("title")));
                item.SetVisible(attrs.Get("visible") != "false");
                item.SetEnabled(attrs.Get("enabled") != "false");
                string showAsAction = attrs.Get("showAsAction");
                if (showAsAction != null)
                {
                    ShowAsAction value = ShowAsAction.Never;
                    foreach (string flag in showAsAction.Split('|'))
                    {
                        switch (flag.Trim())
                        {
                            case "ifRoom":
                                value |= ShowAsAction.IfRoom;
                                break;
                            case "always":
                                value |= ShowAsAction.Always;
                                break;
                            case "withText":
                                value |= ShowAsAction.WithText;
                                break;
                            case "collapseActionView":
                                value |= ShowAsAction.CollapseActionView;
                                break;
                        }
                    }
                    item.SetShowAsAction(value);
                }
            }
        }
    }
}
