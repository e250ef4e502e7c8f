/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): UIElement, the base of
 * visible elements: visibility, opacity, transforms and the routed input events. No rendering.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityMaskProperty = DependencyProperty.Register("OpacityMask", typeof(Brush), typeof(UIElement), null);

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public Point RenderTransformOrigin
        {
            get { return (Point)GetValue(RenderTransformOriginProperty); }
            set { SetValue(RenderTransformOriginProperty, value); }
        }

        public Projection Projection
        {
            get { return (Projection)GetValue(ProjectionProperty); }
            set { SetValue(ProjectionProperty, value); }
        }

        public Brush OpacityMask
        {
            get { return (Brush)GetValue(OpacityMaskProperty); }
            set { SetValue(OpacityMaskProperty, value); }
        }

        // No layout: every element sits at the same place, so the transform changes nothing.
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new TranslateTransform();
        }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        /// <summary>
        /// MouseMove, GotFocus and LostFocus are never raised in this stub, because no code in this
        /// class invokes them. Silverlight raises them on pointer movement and on focus changes.
        /// </summary>
        public event MouseEventHandler MouseMove;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        // Each element on a routed event's way up: the ordinary handlers, unless already handled.
        internal virtual void OnMouseLeftButtonDownCore(MouseButtonEventArgs e)
        {
            if (MouseLeftButtonDown != null && !e.Handled)
            {
                MouseLeftButtonDown(this, e);
            }
        }

        internal virtual void OnMouseLeftButtonUpCore(MouseButtonEventArgs e)
        {
            if (MouseLeftButtonUp != null && !e.Handled)
            {
                MouseLeftButtonUp(this, e);
            }
        }

        internal void OnManipulationStartedCore(ManipulationStartedEventArgs e)
        {
            if (ManipulationStarted != null && !e.Handled)
            {
                ManipulationStarted(this, e);
            }
        }

        internal void OnManipulationDeltaCore(ManipulationDeltaEventArgs e)
        {
            if (ManipulationDelta != null && !e.Handled)
            {
                ManipulationDelta(this, e);
            }
        }

        internal void OnManipulationCompletedCore(ManipulationCompletedEventArgs e)
        {
            if (ManipulationCompleted != null && !e.Handled)
            {
                ManipulationCompleted(this, e);
            }
        }
    }
}
