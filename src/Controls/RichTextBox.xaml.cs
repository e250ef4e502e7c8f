/*
 * Extends the rich text box so that its XAML content, hyperlink colour and hyperlink click handler
 * can be set by binding. Setting XamlData loads the markup, then recolours hyperlinks and attaches
 * an internal click handler, both at once and on every later Loaded event. The internal handler
 * records that a link was clicked and forwards the click to LinkHandler. The mouse overrides use
 * that flag, and a flag for movement, to decide whether a left-button release is marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;

namespace CyreZo.Controls
{
    public class RichTextBoxBindable : RichTextBox
    {
        // link foreground color
        public static DependencyProperty LinkForegroundProperty = DependencyProperty.Register("LinkForeground", typeof(string), typeof(RichTextBoxBindable), new PropertyMetadata(OnLinkForegroundChanged));
        public string LinkForeground { get { return (string)GetValue(LinkForegroundProperty); } set { SetValue(LinkForegroundProperty, value); } }
        public static void OnLinkForegroundChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var box = o as RichTextBoxBindable;
            if (box != null)
                RichTextBoxBindable.SetLinkForeground(box, box.LinkForeground);
        }
        /// <summary>
        /// Only Hyperlinks that sit directly in a top-level Paragraph are recoloured; links nested
        /// inside other inlines keep their colour. A null or empty colour string leaves every link
        /// unchanged.
        /// </summary>
        public static void SetLinkForeground(RichTextBox Box, string Color)
        {
            if (string.IsNullOrEmpty(Color))
                return;

            foreach (var block in Box.Blocks)
            {
                var paragraph = block as Paragraph;
                if (paragraph != null)
                {
                    foreach (var inline in paragraph.Inlines)
                    {
                        var hyper = inline as Hyperlink;
                        if (hyper != null)
                            hyper.Foreground = new SolidColorBrush(Utils.ArgbToColor(Color, true));
                    }
                }
            }
        }

        // XAML data
        public static DependencyProperty XamlDataProperty = DependencyProperty.Register("XamlData", typeof(string), typeof(RichTextBoxBindable), new PropertyMetadata(OnXamlDataChanged));
        public string XamlData { get { return (string)GetValue(XamlDataProperty); } set { SetValue(XamlDataProperty, value); } }
        public static void OnXamlDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var box = o as RichTextBoxBindable;
            if (box != null)
            {
                // Any exception from loading the markup or binding the links is swallowed, so
                // malformed markup raises no error to the binding source.
                try
                {
                    // load
                    box.Xaml = e.NewValue as string;

                    // colour and bind the links now, and again once loaded
                    box.richText_Loaded(box, null);
                    // Removing the handler before adding it keeps a single Loaded subscription,
                    // however often XamlData changes.
                    box.Loaded -= box.richText_Loaded;
                    box.Loaded += box.richText_Loaded;
                }
                catch
                {
                    // ignore
                }
            }
        }
        private void richText_Loaded(object sender, RoutedEventArgs e)
        {
            var elem = sender as RichTextBoxBindable;
            RichTextBoxBindable.SetLinkForeground(elem, elem.LinkForeground);

            // link click
            Utils.BindLinkInRichTextBox(elem, _internalLinkHandler, _internalLinkHandler);
        }

        // link handler
        public static DependencyProperty LinkHandlerProperty = DependencyProperty.Register("LinkHandler", typeof(RoutedEventHandler), typeof(RichTextBoxBindable), new PropertyMetadata(OnLinkHandlerChanged));
        public RoutedEventHandler LinkHandler { get { return (RoutedEventHandler)GetValue(LinkHandlerProperty); } set { SetValue(LinkHandlerProperty, value); } }
        private bool _linkedClicked = false;
        public static void OnLinkHandlerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var box = o as RichTextBoxBindable;
            if (box != null)
            {
                // link click
                Utils.BindLinkInRichTextBox(box, box._internalLinkHandler, box._internalLinkHandler);
            }
        }

        // internal link handler
        private void _internalLinkHandler(object sender, RoutedEventArgs e)
        {
            // The next mouse-up reads this flag to decide whether that release is marked handled.
            _linkedClicked = true;

            // external
            if (LinkHandler != null)
                LinkHandler(sender, e);
        }

        public RichTextBoxBindable()
        {
            base.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            // This assignment goes through the hiding Margin setter below, so the stored left
            // margin ends up as -10.
            this.Margin = new System.Windows.Thickness(0);
            base.BorderThickness = new System.Windows.Thickness(0);
        }

        /// <summary>
        /// Base handling may mark the press handled, so Handled is cleared to let the press keep
        /// bubbling to parents. Both flags restart for the new gesture.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // base
            base.OnMouseLeftButtonDown(e);

            // check
            e.Handled = false;
            _linkedClicked = false;
            _mouseMove = false;
        }

        private bool _mouseMove = false;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Any move between press and release counts as a drag. Base handling does not run for
            // moves.
            _mouseMove = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // After a drag, the release skips base handling and leaves Handled as it was.
            // Otherwise a release that followed a link click is marked handled, so parents do not
            // also act on it, while a plain tap bubbles on.
            if (_mouseMove == true)
                return;

            // base
            base.OnMouseLeftButtonUp(e);

            // reset
            e.Handled = _linkedClicked;
        }


        // double size issue
        public new Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set 
            {
                Thickness v = value;
                // Margin hides the inherited property instead of overriding it. Only sets made
                // through this type shift the left side by -10: a Margin of 12 stores Left 2. A
                // set through a base-type reference bypasses the shift.
                v.Left -= 10;
                SetValue(MarginProperty, v); 
            }
        }
    }
}
