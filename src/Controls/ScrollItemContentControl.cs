/*
 * Hosts a header, a scrolled body and a footer, and fills the item panel ScrollerItems in one of
 * two ways: with UIElements taken directly from Items, or with one templated container per
 * ItemsSource entry when ItemTemplate is set. Dependency-property change callbacks push new
 * header, footer, content and offset values into the named parts at once. _FillItems rebuilds the
 * panel whenever the source or item list changes and on Loaded. Loaded fills the items and then
 * calls the virtual Bind hook, and Unloaded calls Unbind and empties the panel, so derived classes
 * attach and detach their handlers in those hooks. SelectedIndex and SelectedItem index into
 * _items, which _FillItems replaces with a snapshot of ItemsSource in template mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CyreZo.Controls
{
    public partial class ScrollItemContentControl : UserControl
    {
        #region Regions
        #region Constructors
        public ScrollItemContentControl()
        {
            // Required to initialize variables
            InitializeComponent();

            // Horizontal scrolling is disabled; the control moves only vertically, through
            // ScrollableHeightOffset.
            ScrollerRoot.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            // Subscribed once here, so the same pair of handlers serves every load and unload
            // cycle of the control.
            Loaded += ScrollItemContentViewer_Loaded;
            Unloaded += ScrollItemContentViewer_Unloaded;
        }

        /// <summary>
        /// Items are built before Bind so that handlers attached in Bind, such as the derived
        /// viewer's LayoutUpdated check of ScrollerItems.Children[0], find a populated panel.
        /// </summary>
        private void ScrollItemContentViewer_Loaded(object sender, RoutedEventArgs e)
        {
            _FillItems();
            ScrollItemContentViewer_Bind();
        }

        /// <summary>
        /// Hooked on the Content, header and footer elements, so each of them loading re-runs Bind;
        /// Bind starts with Unbind, which keeps these repeated calls from stacking handlers.
        /// </summary>
        private void Conent_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollItemContentViewer_Bind();
        }
        #endregion

        #region Overidable Methods
        /// <summary>
        /// The panel is emptied here and rebuilt by _FillItems on the next Loaded, so containers do
        /// not outlive the control's time in the tree.
        /// </summary>
        protected virtual void ScrollItemContentViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            ScrollItemContentViewer_Unbind();
            ScrollerItems.Children.Clear();
        }
        //=============================================================================
        protected virtual void ScrollItemContentViewer_Bind()
        {
            // The base hook only unbinds; overrides call Unbind first and then subscribe, which
            // leaves exactly one subscription per handler however often Bind runs.
            ScrollItemContentViewer_Unbind();
        }
        //=============================================================================
        protected virtual void ScrollItemContentViewer_Unbind()
        {
        }
        #endregion
        #endregion

        #region Properties


        #region ScrollableHeightOffset
        /// <summary>
        /// Defaults to 0. The callback fires only when the value changes, so setting the same
        /// offset again after the user has scrolled away does not scroll back.
        /// </summary>
        public static readonly DependencyProperty ScrollableHeightOffsetProperty = DependencyProperty.Register("ScrollableHeightOffset", typeof(double), typeof(ScrollItemContentControl),
        new PropertyMetadata(OnScrollableHeightOffsetChanged));

        public double ScrollableHeightOffset
        {
            get { return (double)GetValue(ScrollableHeightOffsetProperty); }
            set { SetValue(ScrollableHeightOffsetProperty, value); }
        }

        public static void OnScrollableHeightOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollItemContentControl c = o as ScrollItemContentControl;
            if (c != null)
            {
                c.ScrollerRoot.ScrollToVerticalOffset((double)e.NewValue);
            }

        }
        #endregion

        #region ItemsSource
        /// <summary>
        /// Read by _FillItems only when ItemTemplate is set; in that mode each entry becomes one
        /// container and one element of _items.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ScrollItemContentControl), new PropertyMetadata(OnItemsSourceChanged));

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        //==========================================================================

        public static void OnItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollItemContentControl c = o as ScrollItemContentControl;
            if (c != null)
            {
                // Runs on every change, including before the control has loaded, so the panel
                // reflects the new source immediately.
                c._FillItems();
            }
        }

        #endregion

        #region ItemTemplate

        /// <summary>
        /// Chooses the fill mode in _FillItems. It has no change callback, so setting it after
        /// ItemsSource takes effect only at the next _FillItems call, such as the next Loaded or a
        /// later ItemsSource or Items change.
        /// </summary>
        public static DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ScrollItemContentControl), new PropertyMetadata(null));

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }


        #endregion

        #region Content
        /// <summary>
        /// The value is placed directly into ScrollerRoot; when it is a FrameworkElement, its
        /// loading re-runs Bind through Conent_Loaded.
        /// </summary>
        public static DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(ScrollItemContentControl), new PropertyMetadata(OnContentChanged));

        public UIElement Content
        {
            get
            {
                return (UIElement)GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }

        //==========================================================================

        public static void OnContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollItemContentControl c = o as ScrollItemContentControl;
            if (c != null)
            {
                c.ScrollerRoot.Content = e.NewValue;
                if (e.NewValue is FrameworkElement)
                {
                    FrameworkElement f = e.NewValue as FrameworkElement;
                    // Removing before adding keeps a single subscription when the same element is
                    // assigned more than once.
                    f.Loaded -= c.Conent_Loaded;
                    f.Loaded += c.Conent_Loaded;
                }
            }
        }
        #endregion

        #region HeaderTemplate
        /// <summary>
        /// Each change materialises the template into a new element that replaces whatever
        /// ScrollerHeader holds.
        /// </summary>
        public static DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(ScrollItemContentControl), new PropertyMetadata(OnHeaderTemplateChanged));

        public DataTemplate HeaderTemplate
        {
            get
            {
                return (DataTemplate)GetValue(HeaderTemplateProperty);
            }
            set
            {
                SetValue(HeaderTemplateProperty, value);
            }
        }

        //==========================================================================

        public static void OnHeaderTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollItemContentControl c = o as ScrollItemContentControl;
            if (c != null)
            {
                // Clearing first means that setting null just removes the header. HeaderContent
                // shares this panel, so whichever of the two was set last wins.
                c.ScrollerHeader.Children.Clear();
                if (e.NewValue is DataTemplate)
                {
                    // LoadContent creates a fresh instance on every call, so re-setting the
                    // template discards the previous header element.
                    FrameworkElement f = (e.NewValue as DataTemplate).LoadContent() as FrameworkElement;
                    c.ScrollerHeader.Children.Add(f);
                    f.Loaded -= c.Conent_Loaded;
                    f.Loaded += c.Conent_Loaded;
                }
            }
        }
        #endregion

        #region HeaderContent
        /// <summary>
        /// Shares ScrollerHeader with HeaderTemplate.
        /// </summary>
        public static DependencyProperty HeaderContentProperty =
            DependencyProperty.Register("HeaderContent", typeof(UIElement), typeof(ScrollItemContentControl), new PropertyMetadata(OnHeaderContentChanged));

        public UIElement HeaderContent
        {
            get
            {
                return (UIElement)GetValue(HeaderContentProperty);
            }
            set
            {
                SetValue(HeaderContentProperty, value);
            }
        }

        //==========================================================================
        public static void OnHeaderContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollItemContentControl c = o as ScrollItemContentControl;
            if (c != null)
            {
                // Clearing first replaces any element produced by HeaderTemplate, and a null or
                // non-FrameworkElement value leaves the header empty.
                c.ScrollerHeader.Children.Clear();
                if (e.NewValue is FrameworkElement)
                {
                    FrameworkElement f = e.NewValue as FrameworkElement;
                    c.ScrollerHeader.Children.Add(f);
                    f.Loaded -= c.Conent_Loaded;
                    f.Loaded += c.Conent_Loaded;
                }
            }
        }


        #endregion

        #region FooterContent
        /// <summary>
        /// Also written by OnFooterTemplateChanged, so after a template change this property holds
        /// the element that the template produced.
        /// </summary>
        public static DependencyProperty FooterContentProperty =
            DependencyProperty.Register("FooterContent", typeof(UIElement), typeof(ScrollItemContentControl), new PropertyMetadata(OnFooterContentChanged));

        public UIElement FooterContent
        {
            get
            {
                return (UIElement)GetValue(FooterContentProperty);
            }
            set
            {
                SetValue(FooterContentProperty, value);
            }
        }

        //==========================================================================

        public static void OnFooterContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollItemContentControl c = o as ScrollItemContentControl;
            if (c != null)
            {
                c.ScrollerFooter.Children.Clear();
                if (e.NewValue is FrameworkElement)
                {
                    FrameworkElement f = e.NewValue as FrameworkElement;
                    c.ScrollerFooter.Children.Add(f);
                    f.Loaded -= c.Conent_Loaded;
                    f.Loaded += c.Conent_Loaded;
                }
            }
        }




        //==========================================================================

        #endregion

        #region FooterTemplate
        public static DependencyProperty FooterTemplateProperty =
            DependencyProperty.Register("FooterTemplate", typeof(DataTemplate), typeof(ScrollItemContentControl), new PropertyMetadata(OnFooterTemplateChanged));

        /// <summary>
        /// Unlike HeaderTemplate, the loaded element is routed through FooterContent rather than
        /// added directly.
        /// </summary>
        public DataTemplate FooterTemplate
        {
            get
            {
                return (DataTemplate)GetValue(FooterTemplateProperty);
            }
            set
            {
                SetValue(FooterTemplateProperty, value);
            }
        }

        //==========================================================================

        #endregion

        #region ItemsAreClickable
        public static DependencyProperty ItemsAreClickableProperty =
            DependencyProperty.Register("ItemsAreClickable", typeof(bool), typeof(ScrollItemContentControl), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true. It is read only when containers are created, so a change applies at
        /// the next _FillItems.
        /// </summary>
        public bool ItemsAreClickable
        {
            get
            {
                return (bool)GetValue(ItemsAreClickableProperty);
            }
            set
            {
                SetValue(ItemsAreClickableProperty, value);
            }
        }


        //==========================================================================

        public static void OnFooterTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollItemContentControl c = o as ScrollItemContentControl;
            if (c != null)
            {
                // FooterContent's own callback clears the panel again and adds the new element;
                // because LoadContent returns a new instance, that callback always sees a changed
                // value.
                c.ScrollerFooter.Children.Clear();
                if (e.NewValue != null)
                {
                    FrameworkElement f = (e.NewValue as DataTemplate).LoadContent() as FrameworkElement;
                    c.FooterContent = f;
                    // FooterContent's callback has already subscribed this handler, and the
                    // removal before adding prevents a second subscription.
                    f.Loaded -= c.Conent_Loaded;
                    f.Loaded += c.Conent_Loaded;
                }
            }
        }
        //==========================================================================

        #endregion

        #region Items
        protected List<object> _items;

        /// <summary>
        /// Setting replaces the list and rebuilds the panel. In template mode with a non-null
        /// ItemsSource, _FillItems then overwrites _items with a snapshot of ItemsSource. With a
        /// template but no source, the panel is cleared and the assigned list is kept.
        /// </summary>
        public List<object> Items
        {
            get
            {
                // Returns the live list; adding to it or removing from it does not refresh the
                // panel.
                return _items;
            }

            set
            {
                _items = value;
                _FillItems();
            }
        }
        #endregion


        #region SelectedIndex & SelectionChanged Event
        /// <summary>
        /// Raised from the SelectedIndex setter with at most one old item and exactly one new item.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        //=============================================================================
        private int selectedIndex = 0;
        //=============================================================================
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                // Out-of-range values are ignored without raising the event; with three items,
                // setting -1 or 3 changes nothing. Setting the current index again still raises
                // SelectionChanged, because there is no equality check.
                if (value >= 0 && value < _items.Count)
                {
                    int previousIndex = selectedIndex;
                    selectedIndex = value;

                    if (SelectionChanged != null)
                    {

                        List<object> oldItems = new List<object>();
                        // The previous index can exceed the list after _items was replaced by a
                        // shorter one; in that case oldItems stays empty.
                        if (previousIndex < _items.Count)
                            oldItems.Add(_items[previousIndex]);


                        List<object> newItems = new List<object>();
                        newItems.Add(_items[selectedIndex]);

                        SelectionChangedEventArgs e = new SelectionChangedEventArgs(oldItems, newItems);
                        SelectionChanged(this, e);
                    }
                }
            }
        }
        //=============================================================================
        public object SelectedItem
        {
            get
            {
                // selectedIndex starts at 0, so a non-empty list reports its first item before any
                // selection is made; the result is null for a null list or an out-of-range index.
                return _items != null && selectedIndex < _items.Count ? _items[selectedIndex] : null;
            }
        }
        #endregion

        #endregion

        #region Helper Functions

        /// <summary>
        /// In direct mode with no ItemTemplate, the panel mirrors the UIElements in _items. In
        /// template mode, the panel and _items are rebuilt together from ItemsSource.
        /// </summary>
        protected void _FillItems()
        {

            // Cleared first because a UIElement can have only one visual parent, and direct mode
            // re-adds the same element instances on every rebuild.
            ScrollerItems.Children.Clear();
            if (ItemTemplate == null)
            {
                if (_items != null)
                {
                    foreach (object item in _items)
                    {
                        // Non-UIElement entries are skipped here but stay in _items, so
                        // SelectedIndex still counts them.
                        if (item is UIElement)
                        {
                            ScrollerItems.Children.Add((UIElement)item);
                        }
                    }
                }
            }
            else if (ItemsSource != null && ItemTemplate != null)
            {
                // Building the snapshot alongside the containers keeps _items and the panel
                // children in one-to-one order: three source entries give three containers and a
                // three-element _items.
                List<object> temp = new List<object>();
                foreach (object item in ItemsSource)
                {
                    _CreateVisualItem(item);
                    temp.Add(item);
                }

                // The previous Items list is dropped, so SelectedIndex from now on refers to
                // positions in this snapshot.
                _items = temp;
            }
        }
        //==============================================================================

        private void _CreateVisualItem(object item)
        {
            // Both container kinds take the item as Content and as DataContext, so template
            // bindings resolve against the data item and the viewer's tap handler can find it
            // through DataContext.
            ContentControl container;


            if (ItemsAreClickable)
            {
                // When items are clickable, a ListBoxItem is used as the container; otherwise a
                // plain ContentControl is used.
                container = new ListBoxItem();
                container.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                container.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                container.DataContext = item;
                container.Content = item;
                container.ContentTemplate = ItemTemplate;
            }
            else
            {
                container = new ContentControl();
                container.ContentTemplate = ItemTemplate;
                container.Content = item;
                container.DataContext = item;
            }
            // The stretch, padding and margin settings are applied to both kinds, so every
            // container fills the panel's width with no spacing of its own.
            container.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            container.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            container.Padding = new Thickness(0);
            container.Margin = new Thickness(0);
            // Containers are appended in source order, so a child's index equals its item's index
            // in _items.
            ScrollerItems.Children.Add(container);


        }

        #endregion


        /// <summary>
        /// Asks Extensions.TestVisibility whether Item is in view of ScrollerRoot vertically, then
        /// writes that single flag to IsVisible on each descendant returned by GetVisualDescendents
        /// that implements IScrollableItem.
        /// </summary>
        protected void _UpdateItemVisibility(FrameworkElement Item)
        {
            bool isInView = Extensions.TestVisibility(Item, ScrollerRoot, Orientation.Vertical, true);
            var children = Extensions.GetVisualDescendents(Item);
            foreach (object child in children)
            {
                IScrollableItem scrollableItem = child as IScrollableItem;
                if (scrollableItem != null)
                {
                    scrollableItem.IsVisible = isInView;
                }
            }
        }
        /// <summary>
        /// Every child of ScrollerItems must be a FrameworkElement here, because the foreach casts
        /// each child to that type.
        /// </summary>
        protected void _UpdateItemsVisibility()
        {
            foreach (FrameworkElement item in ScrollerItems.Children)
            {
                _UpdateItemVisibility(item);
            }
        }



    }
}
