/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): PropertyPath, the path of
 * a binding or the property an animation targets (text, or a dependency property itself).
 */
using System;

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public PropertyPath(object parameter)
        {
            DependencyProperty = parameter as DependencyProperty;
            Path = DependencyProperty != null ? "(" + DependencyProperty.ToString() + ")" : Convert.ToString(parameter);
        }

        public string Path { get; private set; }

        // Set when the path was made from a dependency property.
        internal DependencyProperty DependencyProperty { get; private set; }
    }
}
