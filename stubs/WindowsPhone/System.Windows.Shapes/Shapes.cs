/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): the shapes (Shape,
 * Rectangle, Path) with their fill and outline brushes (kept, not drawn).
 */
using System;
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), null);

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
    }

    public sealed class Rectangle : Shape
    {
    }

    public sealed class Path : Shape
    {
    }
}
