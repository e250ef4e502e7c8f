/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Timeline, the base of
 * animations and storyboards, and RepeatBehavior. A timeline knows how long it runs
 * and, for animations, which value it leaves on its target; there is no interpolation.
 */
using System;
using System.Collections.Generic;

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        bool _forever;

        public static RepeatBehavior Forever
        {
            get
            {
                RepeatBehavior r = new RepeatBehavior();
                r._forever = true;
                return r;
            }
        }

        internal bool IsForever
        {
            get { return _forever; }
        }
    }

    public abstract class Timeline : DependencyObject
    {
        public static readonly DependencyProperty BeginTimeProperty = DependencyProperty.Register("BeginTime", typeof(TimeSpan?), typeof(Timeline), new PropertyMetadata(TimeSpan.Zero));
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(Timeline), null);

        public TimeSpan? BeginTime
        {
            get { return (TimeSpan?)GetValue(BeginTimeProperty); }
            set { SetValue(BeginTimeProperty, value); }
        }

        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }

        public event EventHandler Completed;

        // Set by the XAML reader: the root whose names Storyboard.TargetName refers to.
        internal FrameworkElement NameScopeRoot { get; set; }

        // Set by Storyboard.SetTarget.
        internal DependencyObject Target { get; set; }

        // The length of one pass when Duration is Automatic (null: never ends).
        internal virtual TimeSpan? NaturalDuration
        {
            get { return TimeSpan.FromSeconds(1); }
        }

        // From the start until the timeline completes (null: never).
        internal TimeSpan? TotalTime
        {
            get
            {
                TimeSpan? pass = Duration.HasTimeSpan ? Duration.TimeSpan : NaturalDuration;
                if (pass == null || RepeatBehavior.IsForever)
                {
                    return null;
                }
                TimeSpan begin = BeginTime.HasValue ? BeginTime.Value : TimeSpan.Zero;
                return begin + (AutoReverse ? pass.Value + pass.Value : pass.Value);
            }
        }

        // Leaves the timeline's end value on its target; names resolve in NameScopeRoot, else in scope.
        internal virtual void Apply(FrameworkElement scope)
        {
        }

        internal void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        // Finds the target (Storyboard.Target, else Storyboard.TargetName) and walks
        // Storyboard.TargetProperty to the property, then sets value there.
        internal void SetTargetValue(FrameworkElement scope, object value)
        {
            DependencyObject target = Target;
            string name = Storyboard.GetTargetName(this);
            if (target == null && name != null)
            {
                FrameworkElement root = NameScopeRoot ?? scope;
                target = root == null ? null : root.FindName(name) as DependencyObject;
            }
            PropertyPath path = Storyboard.GetTargetProperty(this);
            if (target == null || path == null)
            {
                throw new InvalidOperationException("Cannot resolve the target of the animation (" + name + ").");
            }
            DependencyProperty dp = path.DependencyProperty;
            if (dp == null)
            {
                string[] steps = SplitPath(path.Path);
                for (int i = 0; ; i++)
                {
                    dp = FindProperty(target, steps[i]);
                    if (dp == null || i == steps.Length - 1)
                    {
                        break;
                    }
                    target = target.GetValue(dp) as DependencyObject;
                    if (target == null)
                    {
                        break;
                    }
                }
                if (dp == null || target == null)
                {
                    throw new InvalidOperationException("Cannot resolve TargetProperty " + path.Path + ".");
                }
            }
            target.SetValue(dp, value);
        }

        // "(UIElement.RenderTransform).(TranslateTransform.Y)" -> "UIElement.RenderTransform", "TranslateTransform.Y".
        static string[] SplitPath(string path)
        {
            List<string> steps = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= path.Length; i++)
            {
                char c = i < path.Length ? path[i] : '.';
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (c == '.' && depth == 0)
                {
                    steps.Add(path.Substring(start, i - start).Trim().Trim('(', ')'));
                    start = i + 1;
                }
            }
            return steps.ToArray();
        }

        // "Owner.Name" with Owner the object's type or one of its bases.
        static DependencyProperty FindProperty(DependencyObject obj, string step)
        {
            int dot = step.LastIndexOf('.');
            string owner = step.Substring(0, dot);
            Type ownerType = null;
            for (Type t = obj.GetType(); t != null && ownerType == null; t = t.BaseType)
            {
                if (t.Name == owner)
                {
                    ownerType = t;
                }
            }
            return ownerType == null ? null : DependencyProperty.Find(ownerType, step.Substring(dot + 1));
        }
    }
}
