/*
 * Moves two elements horizontally for slide transitions by animating each one's
 * CompositeTransform.TranslateX over 500 ms with a quadratic ease. SlideLeft adds the transforms
 * when they are missing and shifts both elements left by their own widths. SlideRight animates
 * both back to zero, so it relies on SlideLeft having added the transforms first. Only the second
 * animation receives the completion callback.
 */
using System;
using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    namespace CyreZo.Animations
    {

        public static class SlideAnimation
        {


            /*
             *
             * Slide Page Animation Effect for Transitions
             *
            */

            public static void SlideLeft(FrameworkElement fromElement, FrameworkElement toElement, EventHandler cbCompleted = null)
            {
                CompositeTransform fromTransform = null;
                CompositeTransform toTransform = null;

                // An existing CompositeTransform is kept as it is, so a repeated SlideLeft starts
                // from wherever the element already sits, not from zero.
                if (!(fromElement.RenderTransform is CompositeTransform))
                {
                    fromElement.RenderTransform = new CompositeTransform { TranslateX = 0 };
                }

                if (!(toElement.RenderTransform is CompositeTransform))
                {
                    // A new target starts just past the right edge of the source: with a 480-wide
                    // source it begins at TranslateX 490.
                    toElement.RenderTransform = new CompositeTransform
                    {
                        TranslateX = fromElement.ActualWidth + 10
                    };
                }

                IEasingFunction ease = new QuadraticEase();
                Duration time = TimeSpan.FromMilliseconds(500);

                fromTransform = (CompositeTransform)fromElement.RenderTransform;
                toTransform = (CompositeTransform)toElement.RenderTransform;

                // Each element ends at minus its own width. For two 480-wide elements, the source
                // moves from 0 to -480 and a new target moves from 490 to -480.
                DoubleAnimation fromXAnimation = new DoubleAnimation { To = -fromElement.ActualWidth, EasingFunction = ease, Duration = time };
                DoubleAnimation toXAnimation = new DoubleAnimation { To = -toElement.ActualWidth, EasingFunction = ease, Duration = time };
                fromXAnimation.BeginAnimation(fromTransform, CompositeTransform.TranslateXProperty, null);
                toXAnimation.BeginAnimation(toTransform, CompositeTransform.TranslateXProperty, cbCompleted);
            }

            public static void SlideRight(FrameworkElement fromElement, FrameworkElement toElement, EventHandler cbCompleted = null)
            {
                IEasingFunction ease = new QuadraticEase();
                Duration time = TimeSpan.FromMilliseconds(500);

                // These are direct casts: if either element has no CompositeTransform, as when
                // SlideLeft never ran on it, they throw InvalidCastException.
                CompositeTransform fromTransform = (CompositeTransform)fromElement.RenderTransform;
                CompositeTransform toTransform = (CompositeTransform)toElement.RenderTransform;

                DoubleAnimation fromXAnimation = new DoubleAnimation { To = 0, EasingFunction = ease, Duration = time };
                DoubleAnimation toXAnimation = new DoubleAnimation { To = 0, EasingFunction = ease, Duration = time };

                fromXAnimation.BeginAnimation(fromTransform, CompositeTransform.TranslateXProperty, null);
                toXAnimation.BeginAnimation(toTransform, CompositeTransform.TranslateXProperty, cbCompleted);
            }

        }

    }
