/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): the rich text pieces a
 * RichTextBox holds: blocks (Paragraph) and inlines (Run, Span, Hyperlink), with their
 * collections. Hyperlink raises Click when the host clicks it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public Brush Foreground { get; set; }
    }

    public abstract class Block : TextElement
    {
    }

    public abstract class Inline : TextElement
    {
    }

    public sealed class BlockCollection : Collection<Block>
    {
    }

    public sealed class InlineCollection : Collection<Inline>
    {
    }

    public sealed class Paragraph : Block
    {
        readonly InlineCollection _inlines = new InlineCollection();

        public InlineCollection Inlines
        {
            get { return _inlines; }
        }
    }

    public sealed class Run : Inline
    {
        public string Text { get; set; }
    }

    public class Span : Inline
    {
        readonly InlineCollection _inlines = new InlineCollection();

        public InlineCollection Inlines
        {
            get { return _inlines; }
        }
    }

    public sealed class Hyperlink : Span
    {
        public event RoutedEventHandler Click;

        public string TargetName { get; set; }

        // The user tapping the link.
        internal void RaiseClick()
        {
            if (Click != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                Click(this, e);
            }
        }
    }
}
