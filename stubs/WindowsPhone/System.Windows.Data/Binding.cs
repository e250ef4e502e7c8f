/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): data binding. A binding
 * reads a dotted property path from its Source or from the target's DataContext, follows
 * INotifyPropertyChanged along the path and DataContext changes, and writes the target property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace System.Windows.Data
{
    // Only one-way bindings are used by the app.
    public enum BindingMode
    {
        OneWay = 1
    }

    public abstract class BindingBase
    {
    }

    public class Binding : BindingBase
    {
        public Binding() : this("")
        {
        }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
            Mode = BindingMode.OneWay;
        }

        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public BindingMode Mode { get; set; }
    }

    public sealed class BindingExpression
    {
        readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            Target = target;
            Property = property;
            Binding = binding;
            Mentor = target as FrameworkElement;
        }

        internal Binding Binding { get; private set; }
        internal DependencyObject Target { get; private set; }
        internal DependencyProperty Property { get; private set; }

        // The element whose DataContext feeds the binding: the target, or for a brush or transform
        // the element that holds it.
        internal FrameworkElement Mentor { get; set; }

        // True while the binding itself writes the target (so the write does not remove it).
        internal bool Writing { get; private set; }

        // Reads the path again and writes the target.
        internal void Refresh()
        {
            foreach (INotifyPropertyChanged n in _watched)
            {
                n.PropertyChanged -= OnSourceChanged;
            }
            _watched.Clear();
            object value = Binding.Source;
            if (value == null && Mentor != null)
            {
                value = Mentor.DataContext;
            }
            string path = Binding.Path == null ? "" : Binding.Path.Path;
            foreach (string part in path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null)
                {
                    break;
                }
                INotifyPropertyChanged notifier = value as INotifyPropertyChanged;
                if (notifier != null)
                {
                    notifier.PropertyChanged += OnSourceChanged;
                    _watched.Add(notifier);
                }
                PropertyInfo p = value.GetType().GetProperty(part.Trim(), BindingFlags.Public | BindingFlags.Instance);
                value = p == null ? null : p.GetValue(value, null);
            }
            value = ConvertTo(value, Property.PropertyType);
            Writing = true;
            try
            {
                Target.SetValue(Property, value);
            }
            finally
            {
                Writing = false;
            }
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }

        // Leaves the sources alone once the binding is gone.
        internal void Detach()
        {
            foreach (INotifyPropertyChanged n in _watched)
            {
                n.PropertyChanged -= OnSourceChanged;
            }
            _watched.Clear();
        }

        // Strings become brushes, numbers and enums as they would in XAML.
        static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value == null && type.IsValueType ? Activator.CreateInstance(type) : value;
            }
            try
            {
                if (type == typeof(string))
                {
                    return System.Convert.ToString(value, CultureInfo.CurrentCulture);
                }
                if (value is string)
                {
                    return TypeDescriptor.GetConverter(type).ConvertFromInvariantString((string)value);
                }
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
        }
    }

    public static class BindingOperations
    {
        // Binds dp of target; the binding replaces any earlier one on that property.
        public static BindingExpression SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            BindingExpression expr = new BindingExpression(target, dp, (Binding)binding);
            target.RemoveBinding(dp);
            if (target.Bindings == null)
            {
                target.Bindings = new List<BindingExpression>();
            }
            target.Bindings.Add(expr);
            expr.Refresh();
            return expr;
        }
    }
}
