/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone's XAML handling):
 * FrameworkTemplate and DataTemplate. A template read from XAML keeps its content as XAML text;
 * LoadContent builds a new tree from it each time, with its own names.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public abstract class FrameworkTemplate : DependencyObject
    {
    }

    public class DataTemplate : FrameworkTemplate
    {
        // The content element with the xmlns declarations in scope where it was read.
        internal string Xaml { get; set; }
        // The component whose methods the content's events call, and the resources it can see.
        internal object Component { get; set; }
        internal List<ResourceDictionary> Scope { get; set; }

        public DependencyObject LoadContent()
        {
            if (Xaml == null)
            {
                return null;
            }
            return (DependencyObject)XamlLoader.Build(XElement.Parse(Xaml), null, new XamlBuilder(Component, Scope));
        }
    }
}
