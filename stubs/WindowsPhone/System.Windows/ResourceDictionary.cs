/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): ResourceDictionary (keyed
 * resources; a missing key reads as null) and Style (AppCreator sets an element's Style; it is held,
 * not applied).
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

        public bool Contains(object key)
        {
            return _items.ContainsKey(key);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public sealed class Style : DependencyObject
    {
    }
}
