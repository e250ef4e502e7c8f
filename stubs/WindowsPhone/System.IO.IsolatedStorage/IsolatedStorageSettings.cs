/*
 * Stands in for the Windows Phone platform (the phone SDK): IsolatedStorageSettings, the app's
 * key/value settings, kept in a file of the app's isolated store (.NET's). The app stores only
 * text, so values are strings. Every change is saved at once (the phone saves them when the app
 * closes).
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        // Read anew from the file each time: every change is already there.
        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return new IsolatedStorageSettings(); }
        }

        IsolatedStorageSettings()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return;
                }
                using (BinaryReader reader = new BinaryReader(store.OpenFile(FileName, FileMode.Open)))
                {
                    for (int n = reader.ReadInt32(); n > 0; n--)
                    {
                        string key = reader.ReadString();
                        _values[key] = reader.ReadString();
                    }
                }
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            if (_values.TryGetValue(key, out found))
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
            Save();
        }

        public bool Remove(string key)
        {
            bool removed = _values.Remove(key);
            Save();
            return removed;
        }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (BinaryWriter writer = new BinaryWriter(store.CreateFile(FileName)))
            {
                writer.Write(_values.Count);
                foreach (KeyValuePair<string, object> pair in _values)
                {
                    writer.Write(pair.Key);
                    writer.Write((string)pair.Value);
                }
            }
        }
    }
}
