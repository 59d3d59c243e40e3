// Part of the Android stand-in (the system's permission service, behind ActivityCompat and
// ContextCompat): the runtime permissions the app holds. Asked for one, the stand-in device grants it
// when the app's manifest (Properties/AndroidManifest.xml beside the Resources folder) declares it, as a
// user allowing it would, and denies it otherwise.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Host;

namespace Android.Content.PM
{
    internal static class Permissions
    {
        static readonly HashSet<string> granted = new HashSet<string>();

        public static Permission Check(string permission)
        {
            lock (granted)
            {
                return granted.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        public static Permission Request(string permission)
        {
            if (!Declared().Contains(permission))
            {
                return Permission.Denied;
            }
            lock (granted)
            {
                granted.Add(permission);
            }
            return Permission.Granted;
        }

        /// <summary>
        /// The permissions the manifest's uses-permission elements name.
        /// </summary>
        static IEnumerable<string> Declared()
        {
            string resources = Path.GetFullPath(Device.ResourcesDirectory).TrimEnd(Path.DirectorySeparatorChar);
            string manifest = Path.Combine(Path.GetDirectoryName(resources), "Properties", "AndroidManifest.xml");
            if (!File.Exists(manifest))
            {
                return Enumerable.Empty<string>();
            }
            return XDocument.Load(manifest).Root.Elements("uses-permission")
                .Select(element => (string) element.Attribute(ResourceTable.AndroidNamespace + "name"))
                .Where(name => name != null)
                .ToList();
        }
    }
}
