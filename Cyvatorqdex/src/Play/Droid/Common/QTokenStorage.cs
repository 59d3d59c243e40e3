/*
 * Stores objects as JSON strings in the app's private SharedPreferences, named after the
 * application name and keyed by caller-chosen strings. Save, Load and Delete each open the
 * preferences anew from the current application context. Writes use Commit, so their return value
 * reports whether the change was persisted. The file location properties are not supported and
 * throw NotSupportedException.
 */
using System;
using Android.Content;
using Newtonsoft.Json;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid.Common
{
    public class QTokenStorage : IQTokenStorage
    {
        public static readonly string ACCESS_TOKEN_RESPONSE_KEY = "accessTokenResponseKey";

        public string StorageFileName
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public string StorageFolderPath
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public string StorageFileAbsolutePath
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        
        public bool Delete(string key)
        {
            // An empty key, or a key with no stored string, returns false without opening an
            // editor.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            if (!Exists(key))
            {
                return false;
            }

            var prefs = QAndroidContext.CurrentContext.ApplicationContext.GetSharedPreferences(
                QContext.Device.ApplicationName, FileCreationMode.Private);
            var editor = prefs.Edit();
            editor.Remove(key);
            // Commit writes synchronously and returns whether the removal was persisted.
            return editor.Commit();
        }

        public T Load<T>(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return default(T);
            }

            var json = QAndroidContext.CurrentContext.ApplicationContext.GetSharedPreferences(
                QContext.Device.ApplicationName, FileCreationMode.Private).GetString(key, null);
            // A missing key and an empty stored string both yield default(T), which is null for
            // reference types. Json.NET throws on malformed JSON.
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(json);
        }

        public bool Save(object obj, string key)
        {
            // Null objects and empty keys are rejected with false; an existing value under the
            // same key is overwritten.
            if (string.IsNullOrEmpty(key) || obj == null)
            {
                return false;
            }

            var prefs = QAndroidContext.CurrentContext.ApplicationContext.GetSharedPreferences(
                QContext.Device.ApplicationName, FileCreationMode.Private);
            var editor = prefs.Edit();
            editor.PutString(key, JsonConvert.SerializeObject(obj));
            return editor.Commit();
        }

        /// <summary>
        /// A key counts as present only when a string is stored under it.
        /// </summary>
        private bool Exists(string key)
        {
            return QAndroidContext.CurrentContext.ApplicationContext.GetSharedPreferences(
                QContext.Device.ApplicationName, FileCreationMode.Private).GetString(key, null) != null;
        }
    }
}
