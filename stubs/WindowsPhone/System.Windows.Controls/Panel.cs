/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Panel and its
 * Children collection (which parents each element it gains and lets go of each it loses),
 * StackPanel, Canvas and Orientation. No layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        readonly UIElementCollection _children;

        protected Panel()
        {
            _children = new UIElementCollection(this);
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new List<UIElement>(_children); }
        }
    }

    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            _owner.AttachChild(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement old = this[index];
            base.RemoveItem(index);
            _owner.DetachChild(old);
        }

        protected override void ClearItems()
        {
            List<UIElement> old = new List<UIElement>(this);
            base.ClearItems();
            foreach (UIElement item in old)
            {
                _owner.DetachChild(item);
            }
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    /// <summary>
    /// Silverlight's Canvas places children by its attached Left, Top and ZIndex properties; this
    /// stub declares none of them.
    /// </summary>
    public class Canvas : Panel
    {
    }
}
