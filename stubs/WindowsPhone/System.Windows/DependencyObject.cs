/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): the dependency property
 * system. Properties hold values, fall back to their default (or, for inherited ones, the parent's
 * value) and call their changed callbacks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; set; }
        // Inherited down the element tree when not set locally (DataContext).
        internal bool Inherits { get; set; }
    }

    public struct DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue) : this()
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
        public DependencyProperty Property { get; private set; }
    }

    public sealed class DependencyProperty
    {
        static readonly List<DependencyProperty> _all = new List<DependencyProperty>();

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(name, propertyType, ownerType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(name, propertyType, ownerType, defaultMetadata);
        }

        static DependencyProperty Add(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            DependencyProperty dp = new DependencyProperty();
            dp.Name = name;
            dp.PropertyType = propertyType;
            dp.OwnerType = ownerType;
            dp.Metadata = metadata ?? new PropertyMetadata(null);
            lock (_all)
            {
                _all.Add(dp);
            }
            return dp;
        }

        // The property called name that ownerType or one of its bases registered (for the XAML reader).
        internal static DependencyProperty Find(Type ownerType, string name)
        {
            for (Type t = ownerType; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (_all)
                {
                    foreach (DependencyProperty dp in _all)
                    {
                        if (dp.OwnerType == t && dp.Name == name)
                        {
                            return dp;
                        }
                    }
                }
            }
            return null;
        }

        internal object DefaultValue
        {
            get
            {
                object value = Metadata.DefaultValue;
                if (value == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
                {
                    value = Activator.CreateInstance(PropertyType);
                }
                return value;
            }
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        // The element values are inherited from; FrameworkElement answers its Parent.
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        /// <summary>
        /// This stub does no thread check here or in SetValue; on the platform, reading or writing
        /// a dependency property from a thread other than the object's UI thread throws
        /// UnauthorizedAccessException.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value))
            {
                return value;
            }
            if (dp.Metadata.Inherits)
            {
                DependencyObject parent = InheritanceParent;
                if (parent != null)
                {
                    return parent.GetValue(dp);
                }
            }
            return dp.DefaultValue;
        }

        /// <summary>
        /// Any value is stored whatever its type; the platform's SetValue throws ArgumentException
        /// when the value does not match the type the property was registered with.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            DropBinding(dp);
            object old = GetValue(dp);
            _values[dp] = value;
            Changed(dp, old, value);
        }

        void Changed(DependencyProperty dp, object old, object value)
        {
            if (Equals(old, value))
            {
                return;
            }
            DependencyPropertyChangedEventArgs e = new DependencyPropertyChangedEventArgs(dp, old, value);
            if (dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, e);
            }
            OnPropertyChangedInternal(e);
        }

        // Called after every effective value change (also for inherited values that changed above
        // this object): bindings and inheritance hook in here.
        internal virtual void OnPropertyChangedInternal(DependencyPropertyChangedEventArgs e)
        {
        }

        // Raises the change for an inherited property whose value came from above.
        internal void OnInheritedValueChanged(DependencyProperty dp, object old, object value)
        {
            if (!_values.ContainsKey(dp))
            {
                Changed(dp, old, value);
            }
        }

        // The bindings that write this object's properties (a FrameworkElement also keeps those of
        // the brushes and transforms it holds, whose DataContext it supplies).
        internal List<BindingExpression> Bindings { get; set; }

        internal BindingExpression FindBinding(DependencyProperty dp)
        {
            if (Bindings != null)
            {
                foreach (BindingExpression b in Bindings)
                {
                    if (b.Target == this && b.Property == dp)
                    {
                        return b;
                    }
                }
            }
            return null;
        }

        // A value set from outside replaces the binding, as in Silverlight.
        void DropBinding(DependencyProperty dp)
        {
            BindingExpression b = FindBinding(dp);
            if (b != null && !b.Writing)
            {
                RemoveBinding(dp);
            }
        }

        internal void RemoveBinding(DependencyProperty dp)
        {
            BindingExpression b = FindBinding(dp);
            if (b != null)
            {
                b.Detach();
                Bindings.Remove(b);
                if (b.Mentor != null && b.Mentor != this && b.Mentor.Bindings != null)
                {
                    b.Mentor.Bindings.Remove(b);
                }
            }
        }
    }
}
