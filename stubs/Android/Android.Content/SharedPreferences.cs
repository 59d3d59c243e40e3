// Part of the Android stand-in (Android's android.app.SharedPreferencesImpl): shared preferences kept,
// as on a device, in DATA/shared_prefs/NAME.xml under the app's data folder (Device.DataDirectory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Host;

namespace Android.Content
{
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> opened = new Dictionary<string, SharedPreferences>();

        readonly object sync = new object();
        readonly string path;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        SharedPreferences(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                // Only string elements are read, and Commit writes back only strings, so int,
                // boolean, long, float or set entries in an existing file are dropped at the next
                // commit; Android's implementation keeps all of these types.
                foreach (XElement element in XDocument.Load(path).Root.Elements("string"))
                {
                    values[(string) element.Attribute("name")] = element.Value;
                }
            }
        }

        public static SharedPreferences Open(string name)
        {
            string path = Path.Combine(Device.DataDirectory, "shared_prefs", name + ".xml");
            lock (opened)
            {
                SharedPreferences preferences;
                if (!opened.TryGetValue(path, out preferences))
                {
                    preferences = new SharedPreferences(path);
                    opened[path] = preferences;
                }
                return preferences;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (sync)
            {
                string value;
                return values.TryGetValue(key, out value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        /// <summary>
        /// Applies the edits and writes the file; false when it cannot be written.
        /// </summary>
        bool Commit(List<KeyValuePair<string, string>> edits, HashSet<string> removals)
        {
            lock (sync)
            {
                foreach (string key in removals)
                {
                    values.Remove(key);
                }
                foreach (KeyValuePair<string, string> edit in edits)
                {
                    values[edit.Key] = edit.Value;
                }
                XElement map = new XElement("map");
                foreach (KeyValuePair<string, string> pair in values)
                {
                    map.Add(new XElement("string", new XAttribute("name", pair.Key), pair.Value));
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    string temporary = path + ".tmp";
                    new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(temporary);
                    File.Move(temporary, path, true);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences preferences;
            readonly List<KeyValuePair<string, string>> edits = new List<KeyValuePair<string, string>>();
            readonly HashSet<string> removals = new HashSet<string>();

            public Editor(SharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                if (value == null)
                {
                    return Remove(key);
                }
                edits.Add(new KeyValuePair<string, string>(key, value));
                return this;
            }

            /// <summary>
            /// Removals are applied before the puts of the same commit, as on Android.
            /// </summary>
            public ISharedPreferencesEditor Remove(string key)
            {
                // A key put and then removed in one edit keeps its put value here, because Commit
                // applies every removal first; Android keeps only the last call for each key, so
                // there the key is removed.
                removals.Add(key);
                return this;
            }

            public bool Commit()
            {
                bool written = preferences.Commit(edits, removals);
                edits.Clear();
                removals.Clear();
                return written;
            }
        }
    }
}
