// Stands in for Android.OS.Bundle of Xamarin's Mono.Android: a map of keyed values (intent extras, saved
// instance state, fragment arguments).
using System.Collections.Generic;

namespace Android.OS
{
    [Android.Runtime.Register("android/os/Bundle", DoNotGenerateAcw = true)]
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        internal Bundle(Bundle other)
        {
            foreach (KeyValuePair<string, object> pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public ICollection<string> KeySet()
        {
            return new List<string>(values.Keys);
        }

        public void PutBoolean(string key, bool value)
        {
            values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            values[key] = value;
        }

        public void PutString(string key, string value)
        {
            values[key] = value;
        }

        public void PutParcelable(string key, IParcelable value)
        {
            values[key] = value;
        }

        public IParcelable GetParcelable(string key)
        {
            return Get<IParcelable>(key, null);
        }

        /// <summary>
        /// The class loader that parcelables are read with; the stand-in keeps them as objects, so
        /// there is nothing to load.
        /// </summary>
        public void SetClassLoader(Java.Lang.ClassLoader loader)
        {
        }

        /// <summary>
        /// False when the key is missing or holds another type, as on Android.
        /// </summary>
        public bool GetBoolean(string key)
        {
            return Get(key, false);
        }

        public int GetInt(string key)
        {
            return Get(key, 0);
        }

        public string GetString(string key)
        {
            return Get<string>(key, null);
        }

        internal void Put(string key, object value)
        {
            values[key] = value;
        }

        internal T Get<T>(string key, T defaultValue)
        {
            object value;
            if (key != null && values.TryGetValue(key, out value) && value is T)
            {
                return (T) value;
            }
            return defaultValue;
        }
    }
}
