/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): the render transforms
 * and the plane projection the app sets and animates. They hold values only; nothing is drawn.
 */
using System;

namespace System.Windows.Media
{
    // Maps points between elements; without layout every mapping is the identity.
    public abstract class GeneralTransform : DependencyObject
    {
        public Point Transform(Point point)
        {
            return point;
        }
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class TranslateTransform : Transform
    {
        /// <summary>
        /// Only Y is registered, with no property wrapper; the platform also has X and both
        /// wrappers.
        /// </summary>
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));

        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }
    }

    /// <summary>
    /// Only TranslateX here; the platform adds scale, skew, rotation, center and TranslateY.
    /// </summary>
    public sealed class CompositeTransform : Transform
    {
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), null);

        public double TranslateX
        {
            get { return (double)GetValue(TranslateXProperty); }
            set { SetValue(TranslateXProperty, value); }
        }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationYProperty = DependencyProperty.Register("RotationY", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty LocalOffsetXProperty = DependencyProperty.Register("LocalOffsetX", typeof(double), typeof(PlaneProjection), null);

        public double RotationY
        {
            get { return (double)GetValue(RotationYProperty); }
            set { SetValue(RotationYProperty, value); }
        }

        public double LocalOffsetX
        {
            get { return (double)GetValue(LocalOffsetXProperty); }
            set { SetValue(LocalOffsetXProperty, value); }
        }

        /// <summary>
        /// These are plain properties here, not dependency properties as on the platform, so a
        /// storyboard cannot target them.
        /// </summary>
        public double CenterOfRotationX { get; set; }
        public double RotationX { get; set; }
        public double RotationZ { get; set; }
    }
}
