/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): ContentControl and
 * UserControl, controls with one piece of content. A UIElement content is the child; other content
 * with a ContentTemplate gets the template's new element, whose DataContext is the content; other
 * content without one is shown as its text in a TextBlock, whose DataContext is the content.
 */
using System;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(OnContentChanged));

        UIElement _child;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        /// <summary>
        /// Content is attached here as the control's direct child and its template is not
        /// consulted, unlike Silverlight, where a ContentControl shows its content through its
        /// control template's ContentPresenter; the old child is detached first, so at most one
        /// child is ever attached.
        /// </summary>
        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl c = (ContentControl)d;
            if (c._child != null)
            {
                c.DetachChild(c._child);
                c._child = null;
            }
            object content = c.Content;
            UIElement child = content as UIElement;
            if (child == null && content != null && c.ContentTemplate != null)
            {
                FrameworkElement root = c.ContentTemplate.LoadContent() as FrameworkElement;
                if (root != null)
                {
                    root.DataContext = content;
                }
                child = root;
            }
            else if (child == null && content != null)
            {
                TextBlock text = new TextBlock();
                text.Text = content.ToString();
                text.DataContext = content;
                child = text;
            }
            if (child != null)
            {
                c.AttachChild(child);
                c._child = child;
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (_child != null)
                {
                    yield return _child;
                }
            }
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(OnContentChanged));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserControl c = (UserControl)d;
            if (e.OldValue != null)
            {
                c.DetachChild((UIElement)e.OldValue);
            }
            if (e.NewValue != null)
            {
                c.AttachChild((UIElement)e.NewValue);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                UIElement child = Content;
                if (child != null)
                {
                    yield return child;
                }
            }
        }
    }
}
