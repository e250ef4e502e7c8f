/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): the brushes the app
 * paints with (solid color, image, linear gradient). They only hold their values; nothing is drawn.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace System.Windows.Media
{
    [TypeConverter(typeof(BrushTextConverter))]
    public abstract class Brush : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(Brush), new PropertyMetadata(1.0));

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public sealed class ImageBrush : Brush
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageBrush), null);

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public Stretch Stretch { get; set; }
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : Collection<GradientStop>
    {
    }

    public sealed class LinearGradientBrush : Brush
    {
        /// <summary>
        /// The angle is ignored, so StartPoint and EndPoint keep their defaults; the platform's
        /// constructor turns the angle into an EndPoint, so here the gradient's direction does not
        /// follow it.
        /// </summary>
        public LinearGradientBrush(GradientStopCollection gradientStopCollection, double angle)
        {
            GradientStops = gradientStopCollection;
        }

        public GradientStopCollection GradientStops { get; set; }
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    [TypeConverter(typeof(System.Windows.Media.Imaging.ImageSourceTextConverter))]
    public abstract class ImageSource : DependencyObject
    {
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }
}
