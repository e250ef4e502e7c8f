/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Storyboard. Begin leaves
 * each child's end value on its target at once and raises Completed on the UI loop when the
 * storyboard's time is up; Stop and Pause cancel that.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public sealed class TimelineCollection : Collection<Timeline>
    {
    }

    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        readonly TimelineCollection _children = new TimelineCollection();
        DispatcherTimer _timer;

        public TimelineCollection Children
        {
            get { return _children; }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.Target = target;
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetValue(TargetNameProperty);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        internal override TimeSpan? NaturalDuration
        {
            get
            {
                TimeSpan longest = TimeSpan.Zero;
                foreach (Timeline child in _children)
                {
                    TimeSpan? time = child.TotalTime;
                    if (time == null)
                    {
                        return null;
                    }
                    if (time.Value > longest)
                    {
                        longest = time.Value;
                    }
                }
                return longest;
            }
        }

        internal override void Apply(FrameworkElement scope)
        {
            foreach (Timeline child in _children)
            {
                child.Apply(NameScopeRoot ?? scope);
            }
        }

        public void Begin()
        {
            Stop();
            Apply(null);
            TimeSpan? time = TotalTime;
            if (time != null)
            {
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = time.Value;
                timer.Tick += delegate
                {
                    timer.Stop();
                    _timer = null;
                    RaiseCompleted();
                };
                _timer = timer;
                timer.Start();
            }
        }

        /// <summary>
        /// Only cancels the pending Completed, and the values Begin set stay; the platform's Stop
        /// returns the animated properties to their base values.
        /// </summary>
        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// Acts as Stop, so nothing can resume it, unlike the platform, where Pause holds the
        /// animation at its current point.
        /// </summary>
        public void Pause()
        {
            Stop();
        }
    }
}
