/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): DoubleAnimation and the
 * easing the app passes to it (kept, never evaluated).
 */
using System;

namespace System.Windows.Media.Animation
{
    public sealed class DoubleAnimation : Timeline
    {
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(double?), typeof(DoubleAnimation), null);
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(double?), typeof(DoubleAnimation), null);

        public double? From
        {
            get { return (double?)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public double? To
        {
            get { return (double?)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public IEasingFunction EasingFunction { get; set; }

        /// <summary>
        /// Sets the end value at once (To, or From when To is null), with no interpolation and no
        /// easing, unlike the platform, which animates the value over the duration.
        /// </summary>
        internal override void Apply(FrameworkElement scope)
        {
            double? value = To ?? From;
            if (value.HasValue)
            {
                SetTargetValue(scope, value.Value);
            }
        }
    }

    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    public interface IEasingFunction
    {
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
    }

    public sealed class QuadraticEase : EasingFunctionBase
    {
    }
}
