// Part of the Android stand-in (no counterpart in Mono.Android): the attributes of one element of a
// layout or menu file, by local name ("id" for android:id, "showAsAction" for app:showAsAction).
using System.Collections.Generic;
using System.Xml.Linq;

namespace Android.Util
{
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public XmlAttributeSet(XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (!attribute.IsNamespaceDeclaration)
                {
                    values[attribute.Name.LocalName] = attribute.Value;
                }
            }
        }

        public string Get(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }
    }
}
