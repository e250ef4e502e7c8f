/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Application (the app
 * object, its root visual, resources and unhandled-exception event) and Deployment (the app's
 * dispatcher).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        UIElement _rootVisual;
        readonly ResourceDictionary _resources = new ResourceDictionary();
        readonly IList _lifetimeObjects = new List<object>();

        public Application()
        {
            Current = this;
            AddThemeResources(_resources);
        }

        public static Application Current { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public ResourceDictionary Resources
        {
            get { return _resources; }
        }

        public IList ApplicationLifetimeObjects
        {
            get { return _lifetimeObjects; }
        }

        // Setting it shows the tree: Loaded is raised on it (Unloaded on the one it replaces).
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                if (_rootVisual == value)
                {
                    return;
                }
                FrameworkElement old = _rootVisual as FrameworkElement;
                _rootVisual = value;
                if (old != null)
                {
                    old.RaiseUnloaded();
                }
                FrameworkElement fe = value as FrameworkElement;
                if (fe != null)
                {
                    fe.RaiseLoaded();
                }
            }
        }

        // Resources come from the app's folder: "path" or "/path".
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // Files come from the program's base folder, and a "/Name;component/path" address is
            // read as a plain path, unlike the platform, which looks inside that assembly's
            // resources.
            string path = uriResource.OriginalString.TrimStart('/');
            string file = Path.Combine(AppContext.BaseDirectory, path.Replace('/', Path.DirectorySeparatorChar));
            if (!File.Exists(file))
            {
                return null;
            }
            return new StreamResourceInfo(File.OpenRead(file));
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            System.Windows.Markup.XamlLoader.LoadComponent(component, resourceLocator);
        }

        // Gives an exception that escaped a work item to UnhandledException; true when handled.
        internal bool RaiseUnhandledException(Exception e)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e, false);
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }

        // The dark theme's resources that the app and its XAML read.
        static void AddThemeResources(ResourceDictionary r)
        {
            // Only these six keys exist, fixed to dark values and one accent; the platform
            // supplies many more theme resources and follows the user's theme and accent color.
            r["PhoneBackgroundBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
            r["PhoneForegroundBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
            r["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2));
            r["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            r["PhoneFontFamilyLight"] = new FontFamily("Segoe WP Light");
            r["PhoneFontSizeNormal"] = 20.0;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Deployment : DependencyObject
    {
        static readonly Deployment _current = new Deployment();
        readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return _current; }
        }

        public new Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }
}
