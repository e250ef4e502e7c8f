/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): ItemsControl and its
 * Items. Each item gets an element: a UIElement item is its own, any other item gets a
 * ContentControl showing it through ItemTemplate with the item as DataContext. The elements are the control's
 * children. Setting ItemsSource fills Items from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);

        readonly ItemCollection _items;
        readonly List<UIElement> _elements = new List<UIElement>();

        public ItemsControl()
        {
            _items = new ItemCollection(this);
        }

        public ItemCollection Items
        {
            get { return _items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new List<UIElement>(_elements); }
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsControl)d).SourceChanged();
        }

        void SourceChanged()
        {
            _items.Clear();
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    _items.Add(item);
                }
            }
        }

        // The element that shows item, made a child of this control.
        internal UIElement CreateElement(object item)
        {
            UIElement element = item as UIElement;
            if (element == null)
            {
                ContentControl container = new ContentControl();
                container.DataContext = item;
                container.ContentTemplate = ItemTemplate;
                container.Content = item;
                element = container;
            }
            AttachChild(element);
            return element;
        }

        // Keeps the elements in step with Items: added is the new element at index, or null (index
        // -1) when all items went.
        internal void ElementsChanged(int index, UIElement added)
        {
            if (added != null)
            {
                _elements.Insert(index, added);
            }
            else
            {
                List<UIElement> gone = new List<UIElement>(_elements);
                _elements.Clear();
                foreach (UIElement element in gone)
                {
                    DetachChild(element);
                }
            }
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged()
        {
        }
    }

    public sealed class ItemCollection : Collection<object>
    {
        readonly ItemsControl _owner;

        internal ItemCollection(ItemsControl owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, object item)
        {
            UIElement element = _owner.CreateElement(item);
            base.InsertItem(index, item);
            _owner.ElementsChanged(index, element);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.ElementsChanged(-1, null);
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
