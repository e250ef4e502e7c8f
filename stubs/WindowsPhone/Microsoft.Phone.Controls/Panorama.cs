/*
 * Stands in for the Windows Phone platform (the phone SDK): Panorama and Pivot with their items.
 * Both are items controls with a title and one selected item (the first while none is chosen; a
 * pivot that gets items selects its first and says so); swiping is replaced by SelectHeader, which
 * the host calls. A panorama item's element header is its child beside its content. No layout and
 * no animation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Microsoft.Phone.Controls
{
    public abstract class PhoneItemsSelector : ItemsControl
    {
        object _selected;
        object _title;

        internal PhoneItemsSelector()
        {
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public object Title
        {
            get { return _title; }
            set
            {
                if (_title is UIElement)
                {
                    DetachChild((UIElement)_title);
                }
                _title = value;
                if (value is UIElement)
                {
                    AttachChild((UIElement)value);
                }
            }
        }

        public object SelectedItem
        {
            get
            {
                if (Items.Count == 0)
                {
                    return null;
                }
                return Items.Contains(_selected) ? _selected : Items[0];
            }
        }

        public int SelectedIndex
        {
            get { return Items.IndexOf(SelectedItem); }
            set { Select(value >= 0 && value < Items.Count ? Items[value] : null); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (_title is UIElement)
                {
                    yield return (UIElement)_title;
                }
                foreach (UIElement child in base.VisualChildren)
                {
                    yield return child;
                }
            }
        }

        // Selects the item whose header (text or TextBlock text) is header, as a swipe would.
        internal bool SelectHeader(string header)
        {
            foreach (object item in Items)
            {
                object h = item is PivotItem ? ((PivotItem)item).Header : item is PanoramaItem ? ((PanoramaItem)item).Header : item;
                TextBlock text = h as TextBlock;
                if ((text != null ? text.Text : Convert.ToString(h)) == header)
                {
                    Select(item);
                    return true;
                }
            }
            return false;
        }

        void Select(object item)
        {
            object old = SelectedItem;
            _selected = item;
            item = SelectedItem;
            if (old == item)
            {
                return;
            }
            if (SelectionChanged != null)
            {
                SelectionChangedEventArgs e = new SelectionChangedEventArgs(old == null ? new object[0] : new object[] { old }, item == null ? new object[0] : new object[] { item });
                e.OriginalSource = this;
                SelectionChanged(this, e);
            }
            OnSelected(item);
        }

        internal virtual void OnSelected(object item)
        {
        }

        // Selects the first item when none of the items is selected, raising SelectionChanged.
        internal void SelectFirstItem()
        {
            if (Items.Count > 0 && !Items.Contains(_selected))
            {
                object item = Items[0];
                _selected = item;
                if (SelectionChanged != null)
                {
                    SelectionChangedEventArgs e = new SelectionChangedEventArgs(new object[0], new object[] { item });
                    e.OriginalSource = this;
                    SelectionChanged(this, e);
                }
                OnSelected(item);
            }
        }
    }

    public class Panorama : PhoneItemsSelector
    {
    }

    public class PanoramaItem : ContentControl
    {
        object _header;

        // An element header is shown above the content, so it is a child as well.
        public object Header
        {
            get { return _header; }
            set
            {
                if (_header is UIElement)
                {
                    DetachChild((UIElement)_header);
                }
                _header = value;
                if (value is UIElement)
                {
                    AttachChild((UIElement)value);
                }
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (_header is UIElement)
                {
                    yield return (UIElement)_header;
                }
                foreach (UIElement child in base.VisualChildren)
                {
                    yield return child;
                }
            }
        }
    }

    public class Pivot : PhoneItemsSelector
    {
        // A pivot that gets items with none of them selected selects its first, later on the UI loop.
        internal override void OnItemsChanged()
        {
            UILoop loop = UILoop.Current;
            if (loop != null && Items.Count > 0)
            {
                loop.Post(SelectFirstItem);
            }
        }

        // Raised once the newly selected item is shown.
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;

        internal override void OnSelected(object item)
        {
            if (LoadedPivotItem != null && item is PivotItem)
            {
                LoadedPivotItem(this, new PivotItemEventArgs());
            }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class PivotItemEventArgs : EventArgs
    {
    }
}
