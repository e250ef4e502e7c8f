/*
 * Runs staggered page-turn animations and simple delayed fades. The turns swing elements about the
 * Y axis through a PlaneProjection while fading them. AnimateItems and AnimateItemsReverse call
 * AnimateItem for each non-null element with a growing delay. They pass the completion callback
 * only to the element they treat as last. One shared Random adds a small jitter to each delay.
 */
using System.Windows.Media;
using System.Windows.Media.Animation;
using System;
using System.Windows;

namespace CyreZo
{
    public static class TurnsTileEffect
    {
        private static Random _random = new Random();

        public static void AnimateItem(UIElement element, double fromAngle, double toAngle, EventHandler cbCompleted = null, int msDelay = 120, int msDuration = 500, EasingFunctionBase easing = null)
        {
            PlaneProjection p = null;
            // An existing projection is reused. A new one rotates about its left edge
            // (CenterOfRotationX 0).
            if (element.Projection == null)
            {
                element.Projection = new PlaneProjection
                {
                    CenterOfRotationX = 0,
                    RotationX = 0,
                    RotationZ = 0
                };
            }

            p = element.Projection as PlaneProjection;
            if (easing == null)
            {
                easing = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
            }

            // The start angle is set before the delayed start, so the element already sits at that
            // angle while it waits.
            p.RotationY = fromAngle;

            // page rotation
            var rotation = new DoubleAnimation
            {
                From = fromAngle,
                To = toAngle,
                EasingFunction = easing
            };
            var duration = TimeSpan.FromMilliseconds(msDuration);
            rotation.Duration = duration;
            // x is always 0 here. msDelay 120 gives a factor of 0.2057, so with 500 ms the turn
            // starts after about 103 ms, or after about 67 ms when the jitter subtracts 0.0714.
            rotation.BeginTime = duration.Multiply(GetBeginTimeFactor(0, msDelay));

            // page opacity
            var fade = 1.0;
            // A target past ±90 degrees turns the element away, so it is made opaque and fades to
            // 0. Otherwise it fades from its current opacity to 1.
            if (toAngle > 90 || toAngle < -90)
            {
                element.Opacity = 1;
                fade = 0;
            }
            var opacity = new DoubleAnimation
            {
                To = fade,
                EasingFunction = easing
            };
            opacity.Duration = duration.Multiply(.6);
            // The fade fills the last 60% of the turn. For 500 ms it lasts 300 ms and starts 200
            // ms after the rotation, so both end together.
            opacity.BeginTime = rotation.BeginTime + duration - opacity.Duration.TimeSpan;

            // start animation.
            rotation.BeginAnimation(p, PlaneProjection.RotationYProperty); // rotation Y
            // Only the opacity animation receives cbCompleted.
            opacity.BeginAnimation(element, UIElement.OpacityProperty, cbCompleted); // opacity
        }

        public static void AnimateItems(UIElement[] list, double fromAngle, double toAngle, EventHandler cbCompleted = null)
        {
            var index = 1;
            foreach (var item in list)
            {
                if (item != null)
                    AnimateItem(element: item, fromAngle: fromAngle, toAngle: toAngle, cbCompleted: (index == list.Length) ? cbCompleted : null, msDelay: (200 * index), msDuration: 500);
                index++;
            }
        }

        public static void AnimateItemsReverse(UIElement[] list, double fromAngle, double toAngle, EventHandler cbCompleted = null)
        {
            for (int i = 1; i <= list.Length; i++)
            {
                // The array is walked from its end with delays of 120, 240 ms and so on. The first
                // slot is animated last and gets cbCompleted.
                var item = list[list.Length - i];
                if (item != null)
                    AnimateItem(element: item, fromAngle: fromAngle, toAngle: toAngle, cbCompleted: (i == list.Length) ? cbCompleted : null, msDelay: (120 * i), msDuration: 500);
            }
        }

        private static double GetBeginTimeFactor(double x, double y)
        {
            // _random.Next(-1, 1) returns -1 or 0, so the jitter either subtracts 0.0714 or adds
            // nothing.
            return y * 0.001714 + x * -0.00047143 + _random.Next(-1, 1) * 0.0714;
        }

        private static void Fade(UIElement element, double toOpacity, EventHandler cbCompleted = null, int msDuration = 300)
        {
            var easing = new QuadraticEase { EasingMode = EasingMode.EaseInOut };

            var duration = TimeSpan.FromMilliseconds(msDuration);
            var opacity = new DoubleAnimation
            {
                To = toOpacity,
                EasingFunction = easing
            };
            opacity.Duration = duration.Multiply(.6);
            // The fade waits one full msDuration and then runs for 60% of it: 300 ms gives a 300
            // ms wait and a 180 ms fade.
            opacity.BeginTime = duration;

            opacity.BeginAnimation(element, UIElement.OpacityProperty, cbCompleted); // opacity
        }

        public static void FadeIn(UIElement element, EventHandler cbCompleted = null, int msDuration = 300)
        {
            // The start opacity is forced, so the fade always runs over the full range; FadeOut
            // does the same from 1.
            element.Opacity = 0.0;
            Fade(element, 1, cbCompleted, msDuration);
        }

        public static void FadeOut(UIElement element, EventHandler cbCompleted = null, int msDuration = 300)
        {
            element.Opacity = 1.0;
            Fade(element, 0, cbCompleted, msDuration);
        }
    }
}
