/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): FrameworkElement, the
 * element tree. An element keeps its parent and its children; containers hand their children on
 * through VisualChildren and AttachChild/DetachChild. Sizes and alignments are held values only
 * (no layout, no rendering); DataContext is inherited down the tree and feeds the bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null) { Inherits = true });
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), null);

        static readonly List<FrameworkElement> _layoutListeners = new List<FrameworkElement>();
        // The UI loop a layout pass is waiting on: a loop that ended with one pending holds no other.
        static UILoop _layoutPending;

        DependencyObject _parent;
        ResourceDictionary _resources;
        bool _loaded;
        EventHandler _layoutUpdated;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        // Raised after each layout pass (see RequestLayout).
        public event EventHandler LayoutUpdated
        {
            add
            {
                if (_layoutUpdated == null)
                {
                    _layoutListeners.Add(this);
                }
                _layoutUpdated += value;
            }
            remove
            {
                _layoutUpdated -= value;
                if (_layoutUpdated == null)
                {
                    _layoutListeners.Remove(this);
                }
            }
        }

        public DependencyObject Parent
        {
            get { return _parent; }
        }

        internal override DependencyObject InheritanceParent
        {
            get { return _parent; }
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Tag is a plain property in this stub, with no TagProperty; on the platform it is a
        /// dependency property, so there it can be bound or set from a style, and here it cannot.
        /// </summary>
        public object Tag { get; set; }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        /// <summary>
        /// The platform also has MinHeight; this stub has MinWidth, MaxWidth and MaxHeight but no
        /// MinHeight.
        /// </summary>
        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }

        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        public double MaxHeight
        {
            get { return (double)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new ResourceDictionary();
                }
                return _resources;
            }
        }

        // No layout runs: these stay 0.
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingOperations.SetBinding(this, dp, binding);
        }

        // Hands DataContext changes on to the children that inherit it and refreshes the bindings it
        // feeds; a brush or transform set on this element gets its DataContext from here.
        internal override void OnPropertyChangedInternal(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChangedInternal(e);
            DependencyObject held = e.OldValue as DependencyObject;
            if (held != null && !(held is FrameworkElement) && held.Bindings != null && Bindings != null)
            {
                foreach (BindingExpression b in held.Bindings)
                {
                    Bindings.Remove(b);
                }
            }
            held = e.NewValue as DependencyObject;
            if (held != null && !(held is FrameworkElement) && held.Bindings != null)
            {
                if (Bindings == null)
                {
                    Bindings = new List<BindingExpression>();
                }
                foreach (BindingExpression b in held.Bindings.ToArray())
                {
                    b.Mentor = this;
                    Bindings.Add(b);
                    b.Refresh();
                }
            }
            if (e.Property == DataContextProperty)
            {
                if (Bindings != null)
                {
                    foreach (BindingExpression b in Bindings.ToArray())
                    {
                        b.Refresh();
                    }
                }
                foreach (UIElement child in new List<UIElement>(VisualChildren))
                {
                    if (child != null)
                    {
                        child.OnInheritedValueChanged(e.Property, e.OldValue, e.NewValue);
                    }
                }
            }
        }

        // The children the tree walks (VisualTreeHelper, Loaded, inheritance); containers override it.
        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { yield break; }
        }

        // The x:Name table of the XAML this element is the root of (null elsewhere).
        internal Dictionary<string, object> NameScope { get; set; }

        // Makes child a child of this element: sets its parent, then hands on inherited values and,
        // when this element is live (under RootVisual), raises Loaded down the child's tree: later on
        // the UI loop, as the phone does, so a handler added right after the Add still hears it.
        internal void AttachChild(UIElement child)
        {
            FrameworkElement fe = child as FrameworkElement;
            if (fe == null || fe._parent == this)
            {
                return;
            }
            if (fe._parent != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            object oldContext = fe.DataContext;
            fe._parent = this;
            fe.OnInheritedValueChanged(DataContextProperty, oldContext, DataContext);
            if (IsLive)
            {
                UILoop loop = UILoop.Current;
                if (loop == null)
                {
                    fe.RaiseLoaded();
                    return;
                }
                loop.Post(delegate()
                {
                    if (fe.IsLive)
                    {
                        fe.RaiseLoaded();
                    }
                });
            }
        }

        internal void DetachChild(UIElement child)
        {
            FrameworkElement fe = child as FrameworkElement;
            if (fe == null || fe._parent != this)
            {
                return;
            }
            bool wasLive = fe.IsLive;
            object oldContext = fe.DataContext;
            fe._parent = null;
            fe.OnInheritedValueChanged(DataContextProperty, oldContext, fe.DataContext);
            if (wasLive)
            {
                fe.RaiseUnloaded();
            }
        }

        // True when the element is Application.Current.RootVisual or under it.
        internal bool IsLive
        {
            get
            {
                Application app = Application.Current;
                if (app == null || app.RootVisual == null)
                {
                    return false;
                }
                for (DependencyObject e = this; e != null; e = (e is FrameworkElement) ? ((FrameworkElement)e)._parent : null)
                {
                    if (e == app.RootVisual)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        // Loaded goes down the tree, parent first; each element once until it is unloaded.
        internal void RaiseLoaded()
        {
            RequestLayout();
            if (!_loaded)
            {
                _loaded = true;
                if (Loaded != null)
                {
                    Loaded(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
            foreach (UIElement child in new List<UIElement>(VisualChildren))
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null && fe._parent == this)
                {
                    fe.RaiseLoaded();
                }
            }
        }

        internal void RaiseUnloaded()
        {
            RequestLayout();
            foreach (UIElement child in new List<UIElement>(VisualChildren))
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null && fe._parent == this)
                {
                    fe.RaiseUnloaded();
                }
            }
            if (_loaded)
            {
                _loaded = false;
                if (Unloaded != null)
                {
                    Unloaded(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }

        // A layout pass follows each change of the live tree: it runs once on the UI loop (nothing is
        // measured) and raises LayoutUpdated on every listener.
        internal static void RequestLayout()
        {
            UILoop loop = UILoop.Current;
            if (_layoutPending == loop || loop == null)
            {
                return;
            }
            _layoutPending = loop;
            loop.Post(delegate()
            {
                _layoutPending = null;
                foreach (FrameworkElement fe in _layoutListeners.ToArray())
                {
                    EventHandler handler = fe._layoutUpdated;
                    if (handler != null)
                    {
                        handler(fe, EventArgs.Empty);
                    }
                }
            });
        }

        public object FindName(string name)
        {
            for (DependencyObject e = this; e != null; e = (e is FrameworkElement) ? ((FrameworkElement)e)._parent : null)
            {
                FrameworkElement fe = (FrameworkElement)e;
                object found;
                if (fe.NameScope != null && fe.NameScope.TryGetValue(name, out found))
                {
                    return found;
                }
            }
            return null;
        }
    }
}
