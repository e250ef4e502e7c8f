/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone's XAML handling):
 * ContentPropertyAttribute, which names the property a container's child elements in XAML go to.
 */
using System;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
