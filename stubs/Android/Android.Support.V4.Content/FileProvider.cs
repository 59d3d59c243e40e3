// Stands in for Android.Support.V4.Content.FileProvider of the Xamarin Android support library
// (android.support.v4.content.FileProvider): content:// addresses for the app's own files, which it
// shares with other apps. The folders it may share are those of the app's paths resource (the xml
// resource whose root is <paths>, which the manifest's provider names): files-path, cache-path,
// external-path and root-path, each under its name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Runtime;

namespace Android.Support.V4.Content
{
    [Register("android/support/v4/content/FileProvider", DoNotGenerateAcw = true)]
    public class FileProvider : Java.Lang.Object
    {
        FileProvider()
        {
        }

        /// <summary>
        /// content://AUTHORITY/ROOT-NAME/PATH-IN-ROOT for a file in one of the shared folders; a file
        /// outside them throws IllegalArgumentException.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            string path = Path.GetFullPath(file.AbsolutePath);
            KeyValuePair<string, string> best = default(KeyValuePair<string, string>);
            foreach (KeyValuePair<string, string> root in Roots(context))
            {
                string folder = Path.GetFullPath(root.Value).TrimEnd(Path.DirectorySeparatorChar);
                bool inside = path == folder || path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal);
                if (inside && (best.Value == null || folder.Length > best.Value.Length))
                {
                    best = new KeyValuePair<string, string>(root.Key, folder);
                }
            }
            if (best.Value == null)
            {
                throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
            }
            string relative = path.Substring(best.Value.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
            string encoded = string.Join("/", relative.Split('/').Select(Uri.EscapeDataString));
            return Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeDataString(best.Key) + "/" + encoded);
        }

        /// <summary>
        /// The shared folders by name, from the app's paths resource.
        /// </summary>
        static IEnumerable<KeyValuePair<string, string>> Roots(Context context)
        {
            string folder = Path.Combine(Device.ResourcesDirectory, "xml");
            if (!Directory.Exists(folder))
            {
                yield break;
            }
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                XElement paths = XDocument.Load(file).Root;
                if (paths.Name.LocalName != "paths")
                {
                    continue;
                }
                foreach (XElement element in paths.Elements())
                {
                    string baseFolder = BaseFolder(context, element.Name.LocalName);
                    string name = (string) element.Attribute("name");
                    if (baseFolder == null || name == null)
                    {
                        continue;
                    }
                    string sub = (string) element.Attribute("path") ?? string.Empty;
                    yield return new KeyValuePair<string, string>(name, Path.Combine(baseFolder, sub));
                }
            }
        }

        static string BaseFolder(Context context, string kind)
        {
            switch (kind)
            {
                case "files-path":
                    return context.FilesDir.AbsolutePath;
                case "cache-path":
                    return context.CacheDir.AbsolutePath;
                case "external-path":
                    return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                case "root-path":
                    return Path.GetPathRoot(Path.GetFullPath("."));
            }
            return null;
        }
    }
}
