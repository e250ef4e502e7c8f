/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): RichTextBox, text with
 * paragraphs and links. Setting Xaml (a Section of Paragraphs) fills Blocks: text becomes Runs,
 * Hyperlink elements Hyperlinks (with TargetName), other inline elements Spans. Looks (colours,
 * fonts, decorations) are not kept.
 */
using System;
using System.Windows.Documents;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class RichTextBox : Control
    {
        readonly BlockCollection _blocks = new BlockCollection();

        public BlockCollection Blocks
        {
            get { return _blocks; }
        }

        public string Xaml
        {
            set
            {
                _blocks.Clear();
                string xaml = value ?? "";
                if (xaml.Length == 0)
                {
                    return;
                }
                foreach (XElement p in XElement.Parse(xaml, LoadOptions.PreserveWhitespace).Elements())
                {
                    Paragraph paragraph = new Paragraph();
                    AddInlines(p, paragraph.Inlines);
                    _blocks.Add(paragraph);
                }
            }
        }

        static void AddInlines(XElement parent, InlineCollection inlines)
        {
            foreach (XNode node in parent.Nodes())
            {
                XElement e = node as XElement;
                string name = e == null ? "Run" : e.Name.LocalName;
                if (name == "Run")
                {
                    Run run = new Run();
                    run.Text = e == null ? ((XText)node).Value : e.Value;
                    inlines.Add(run);
                }
                else
                {
                    Span span = new Span();
                    if (name == "Hyperlink")
                    {
                        Hyperlink link = new Hyperlink();
                        link.TargetName = (string)e.Attribute("TargetName");
                        span = link;
                    }
                    AddInlines(e, span.Inlines);
                    inlines.Add(span);
                }
            }
        }
    }
}
