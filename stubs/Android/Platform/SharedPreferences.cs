// Stand-in for the Android platform: SharedPreferences kept in an XML file under the data folder (shared_prefs/NAME.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Platform
{
    /// <summary>
    /// Each file gets one shared instance per full path, loaded on first Get. An Editor batches
    /// edits, and Apply merges them, rewrites the whole XML file and notifies listeners on the main
    /// thread. Unlike Android, the write happens synchronously on the calling thread, and long and
    /// string-set entries in the file are skipped on load.
    /// </summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Files = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Listeners are held by strong reference here; Android holds them weakly, so one that is
        /// never unregistered may be collected there but stays alive here.
        /// </summary>
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> _listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();
        private readonly string _path;

        private SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                string name = (string)e.Attribute("name");
                string value = (string)e.Attribute("value");
                switch (e.Name.LocalName)
                {
                    case "string":
                        _values[name] = e.Value;
                        break;
                    case "boolean":
                        _values[name] = value == "true";
                        break;
                    case "int":
                        _values[name] = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "float":
                        _values[name] = float.Parse(value, CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        internal static SharedPreferences Get(string name)
        {
            lock (Files)
            {
                string path = Path.GetFullPath(Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml"));
                if (!Files.TryGetValue(path, out var prefs))
                    Files[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        // Forgets the loaded files, so that the next start reads them from disk as a new process would.
        internal static void Reset()
        {
            lock (Files)
                Files.Clear();
        }

        private T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(key, out var v))
                    return defValue;
                if (v is T t)
                    return t;
                throw new InvalidCastException(key + " is a " + v.GetType().Name + ", not a " + typeof(T).Name);
            }
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public string GetString(string key, string defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public float GetFloat(string key, float defValue) => Get(key, defValue);

        public bool Contains(string key)
        {
            lock (_values)
                return _values.ContainsKey(key);
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_listeners)
            {
                if (!_listeners.Contains(listener))
                    _listeners.Add(listener);
            }
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_listeners)
                _listeners.Remove(listener);
        }

        private void Commit(bool clear, Dictionary<string, object> changes)
        {
            var changed = new List<string>();
            lock (_values)
            {
                if (clear && _values.Count > 0)
                {
                    _values.Clear();
                }
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        if (_values.Remove(change.Key))
                            changed.Add(change.Key);
                    }
                    else if (!_values.TryGetValue(change.Key, out var old) || !old.Equals(change.Value))
                    {
                        _values[change.Key] = change.Value;
                        changed.Add(change.Key);
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                var root = new XElement("map", _values.OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => v.Value is string s
                    ? new XElement("string", new XAttribute("name", v.Key), s)
                    : new XElement(v.Value is bool ? "boolean" : v.Value is int ? "int" : "float", new XAttribute("name", v.Key),
                        new XAttribute("value", Convert.ToString(v.Value, CultureInfo.InvariantCulture).ToLowerInvariant()))));
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(_path);
            }
            if (changed.Count == 0)
                return;
            Action notify = () =>
            {
                List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners;
                lock (_listeners)
                    listeners = _listeners.ToList();
                foreach (string key in changed)
                {
                    foreach (var listener in listeners)
                        listener.OnSharedPreferenceChanged(this, key);
                }
            };
            if (Android.OS.Looper.MainLooper?.IsCurrentThread != false)
                notify();
            else
                Phone.Post(notify);
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private bool _clear;

            internal Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            /// <summary>
            /// The editor keeps its changes and clear flag after Apply, so applying it again
            /// repeats them, including the clear; Android's editor empties both when it commits.
            /// </summary>
            public void Apply() => _owner.Commit(_clear, _changes);
        }
    }
}
