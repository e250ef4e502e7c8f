/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone's XAML handling): XamlReader
 * (builds an object tree from XAML text) and XamlLoader (applies a page's embedded XAML to the
 * component its InitializeComponent runs for).
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            return XamlLoader.Build(XElement.Parse(xaml), null, null);
        }
    }

    internal static class XamlLoader
    {
        // "/CyreZo;component/MainPage.xaml": the manifest resource "MainPage.xaml" of assembly CyreZo.
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            string uri = resourceLocator.OriginalString.TrimStart('/');
            int split = uri.IndexOf(";component/", StringComparison.Ordinal);
            Assembly assembly = Assembly.Load(new AssemblyName(uri.Substring(0, split)));
            string name = uri.Substring(split + ";component/".Length);
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new IOException("No XAML resource " + name + " in " + assembly.GetName().Name + ".");
                }
                Build(XElement.Load(stream), component, new XamlBuilder(component, null));
            }
        }

        // Builds root (onto target when given) and gives the root element the names of the XAML.
        internal static object Build(XElement root, object target, XamlBuilder builder)
        {
            if (builder == null)
            {
                builder = new XamlBuilder(null, null);
            }
            object result = builder.Build(root, target);
            FrameworkElement fe = result as FrameworkElement;
            if (fe != null)
            {
                fe.NameScope = builder.Names;
            }
            return result;
        }
    }
}
