/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): ResourceDictionary (keyed
 * resources; a missing key reads as null) and Style (held, not applied: nothing in the app styles).
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
    public class ResourceDictionary : DependencyObject, IEnumerable
    {
        readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        public object this[object key]
        {
            get
            {
                object value;
                return _items.TryGetValue(key, out value) ? value : null;
            }
            set { _items[key] = value; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(object key, object value)
        {
            _items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return _items.ContainsKey(key);
        }

        public void Remove(object key)
        {
            _items.Remove(key);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public sealed class Style : DependencyObject
    {
        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
    }
}
