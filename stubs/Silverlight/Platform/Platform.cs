// Stand-in for Silverlight's platform services: WebRequestCreator, IsolatedStorageSettings, IsolatedStorageFile.IsEnabled and AutomationFactory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace System.Net.Browser
{
    /// <summary>
    /// Both stacks hand on to .NET's HttpWebRequest.
    /// </summary>
    public static class WebRequestCreator
    {
        static readonly IWebRequestCreate _creator = new HttpCreator();

        public static IWebRequestCreate ClientHttp
        {
            get { return _creator; }
        }

        sealed class HttpCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(uri);
            }
        }
    }
}

namespace System.IO.IsolatedStorage
{
    public static class IsolatedStorageFileExtensions
    {
        extension(IsolatedStorageFile)
        {
            // Silverlight's switch for the store; the store here is always on.
            public static bool IsEnabled
            {
                get { return true; }
            }
        }
    }

    /// <summary>
    /// A dictionary kept in a file of the user's isolated store, read on first use and written
    /// by Save; each value is stored as JSON with its type name so it reads back typed.
    /// </summary>
    public sealed class IsolatedStorageSettings : IDictionary<string, object>
    {
        static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };
        static IsolatedStorageSettings _application;
        static IsolatedStorageSettings _site;

        readonly string _file;
        Dictionary<string, object> _items;

        IsolatedStorageSettings(string file)
        {
            _file = file;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _application ?? (_application = new IsolatedStorageSettings("__ApplicationSettings")); }
        }

        /// <summary>
        /// Unlike Silverlight, where site settings are shared by every application of the same
        /// domain, these are just a second file in this application's own user store.
        /// </summary>
        public static IsolatedStorageSettings SiteSettings
        {
            get { return _site ?? (_site = new IsolatedStorageSettings("__SiteSettings")); }
        }

        Dictionary<string, object> Items
        {
            get { return _items ?? (_items = Load()); }
        }

        IDictionary<string, object> Generic
        {
            get { return Items; }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ICollection<string> Keys
        {
            get { return Items.Keys; }
        }

        public ICollection<object> Values
        {
            get { return Items.Values; }
        }

        public object this[string key]
        {
            get { return Items[key]; }
            set { Items[key] = value; }
        }

        // Throws when the key is already there.
        public void Add(string key, object value)
        {
            Items.Add(key, value);
        }

        public bool Contains(string key)
        {
            return Items.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return Items.Remove(key);
        }

        public void Clear()
        {
            Items.Clear();
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;

            if (Items.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Silverlight also writes ApplicationSettings and SiteSettings by itself when the
        /// application shuts down; in this stub nothing reaches the file unless Save is called.
        /// </summary>
        public void Save()
        {
            JsonObject document = new JsonObject();

            foreach (KeyValuePair<string, object> item in Items)
            {
                Type type = item.Value != null ? item.Value.GetType() : typeof(object);
                document[item.Key] = new JsonObject
                {
                    ["Type"] = type.AssemblyQualifiedName,
                    ["Value"] = JsonSerializer.SerializeToNode(item.Value, type, _options)
                };
            }

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(_file, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(document.ToJsonString());
            }
        }

        Dictionary<string, object> Load()
        {
            Dictionary<string, object> items = new Dictionary<string, object>();

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(_file))
                {
                    return items;
                }

                using (Stream stream = store.OpenFile(_file, FileMode.Open, FileAccess.Read))
                {
                    foreach (KeyValuePair<string, JsonNode> item in (JsonObject)JsonNode.Parse(stream))
                    {
                        Type type = Type.GetType((string)item.Value["Type"], false);
                        JsonNode value = item.Value["Value"];
                        items[item.Key] = type != null && value != null ? value.Deserialize(type, _options) : null;
                    }
                }
            }

            return items;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        bool IDictionary<string, object>.ContainsKey(string key) => Items.ContainsKey(key);
        bool IDictionary<string, object>.TryGetValue(string key, out object value) => Items.TryGetValue(key, out value);
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Generic.Add(item);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => Generic.Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => Generic.CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Generic.Remove(item);
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }
}

namespace System.Runtime.InteropServices.Automation
{
    /// <summary>
    /// COM automation is never available here.
    /// </summary>
    public static class AutomationFactory
    {
        public static bool IsAvailable
        {
            // Always false here, while Silverlight reports true for trusted out-of-browser
            // applications on Windows, so code guarded by this check never runs.
            get { return false; }
        }

        public static object CreateObject(string progID)
        {
            throw new NotSupportedException("COM automation is not available.");
        }
    }
}
