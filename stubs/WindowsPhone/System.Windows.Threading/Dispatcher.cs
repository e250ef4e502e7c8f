/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Dispatcher,
 * DispatcherOperation and DispatcherTimer. All of them hand their work to the UI loop.
 */
using System;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal Dispatcher()
        {
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            UILoop.Require().Post(a);
            return new DispatcherOperation();
        }
    }

    public sealed class DispatcherOperation
    {
        internal DispatcherOperation()
        {
        }
    }

    // Raises Tick on the UI loop every Interval (real time) while enabled.
    public class DispatcherTimer
    {
        TimeSpan _interval;

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                if (IsEnabled)
                {
                    UILoop.Require().Schedule(this);
                }
            }
        }

        public bool IsEnabled { get; private set; }

        // When the next Tick is due (UILoop clock).
        internal TimeSpan Due { get; set; }

        public void Start()
        {
            IsEnabled = true;
            UILoop.Require().Schedule(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            UILoop loop = UILoop.Current;
            if (loop != null)
            {
                loop.Unschedule(this);
            }
        }

        internal void RaiseTick()
        {
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}
