/*
 * Stands in for the Windows Phone platform: the phone's UI thread. A queue of work items and timers
 * that runs on the thread that started it, in real time. It is also that thread's
 * SynchronizationContext, so BackgroundWorker and await come back to it. An exception escaping a
 * work item goes to Application.UnhandledException; unless handled, the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    internal sealed class UILoop : SynchronizationContext
    {
        static UILoop _current;
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        int _operations;

        UILoop()
        {
        }

        internal static new UILoop Current
        {
            get { return _current; }
        }

        // A new loop bound to the calling thread; it becomes Current.
        internal static UILoop Start()
        {
            UILoop loop = new UILoop();
            _current = loop;
            SynchronizationContext.SetSynchronizationContext(loop);
            return loop;
        }

        internal static UILoop Require()
        {
            UILoop loop = _current;
            if (loop == null)
            {
                throw new InvalidOperationException("No UI loop has been started (UILoop.Start).");
            }
            return loop;
        }

        internal bool Ended { get; private set; }
        internal Exception EndedBy { get; private set; }

        internal void End(Exception e)
        {
            lock (_queue)
            {
                Ended = true;
                EndedBy = e;
                Monitor.PulseAll(_queue);
            }
        }

        internal void Post(Action work)
        {
            lock (_queue)
            {
                _queue.Enqueue(work);
                Monitor.PulseAll(_queue);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(delegate() { d(state); });
        }

        // Background operations (BackgroundWorker) count themselves in and out here.
        public override void OperationStarted()
        {
            Interlocked.Increment(ref _operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
        }

        internal bool Busy
        {
            get { return Volatile.Read(ref _operations) > 0; }
        }

        // Waits, at most for the given time, until the app's background operations have finished:
        // on the phone they end with the app, here they would outlive it in the same process.
        internal void WaitForOperations(TimeSpan most)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (Volatile.Read(ref _operations) > 0 && waited.Elapsed < most)
            {
                Thread.Sleep(10);
            }
        }

        internal void Schedule(DispatcherTimer timer)
        {
            lock (_queue)
            {
                timer.Due = _clock.Elapsed + timer.Interval;
                if (!_timers.Contains(timer))
                {
                    _timers.Add(timer);
                }
                Monitor.PulseAll(_queue);
            }
        }

        internal void Unschedule(DispatcherTimer timer)
        {
            lock (_queue)
            {
                _timers.Remove(timer);
            }
        }

        // Runs the queued work and the timers that are due now, then returns.
        internal void RunPending()
        {
            TimeSpan now = _clock.Elapsed;
            while (!Ended && RunOne(now))
            {
            }
        }

        // Runs queued work and due timers, in real time, for the given time.
        internal void RunFor(TimeSpan time)
        {
            TimeSpan end = _clock.Elapsed + time;
            while (!Ended)
            {
                TimeSpan now = _clock.Elapsed;
                if (now >= end)
                {
                    RunPending();
                    return;
                }
                if (RunOne(now))
                {
                    continue;
                }
                lock (_queue)
                {
                    if (_queue.Count > 0 || Ended)
                    {
                        continue;
                    }
                    TimeSpan wake = end;
                    foreach (DispatcherTimer t in _timers)
                    {
                        if (t.Due < wake)
                        {
                            wake = t.Due;
                        }
                    }
                    TimeSpan wait = wake - _clock.Elapsed;
                    if (wait > TimeSpan.Zero)
                    {
                        Monitor.Wait(_queue, wait);
                    }
                }
            }
        }

        // Runs one queued item, or else one timer due by 'now'; false when there was nothing.
        bool RunOne(TimeSpan now)
        {
            Action work = null;
            lock (_queue)
            {
                if (_queue.Count > 0)
                {
                    work = _queue.Dequeue();
                }
                else
                {
                    DispatcherTimer next = null;
                    foreach (DispatcherTimer t in _timers)
                    {
                        if (t.Due <= now && (next == null || t.Due < next.Due))
                        {
                            next = t;
                        }
                    }
                    if (next != null)
                    {
                        next.Due = _clock.Elapsed + next.Interval + TimeSpan.FromTicks(1);
                        work = next.RaiseTick;
                    }
                }
            }
            if (work == null)
            {
                return false;
            }
            try
            {
                work();
            }
            catch (Exception e)
            {
                Fail(e);
            }
            return true;
        }

        void Fail(Exception e)
        {
            Application app = Application.Current;
            bool handled = false;
            try
            {
                handled = app != null && app.RaiseUnhandledException(e);
            }
            catch (Exception inner)
            {
                e = inner;
            }
            if (!handled)
            {
                End(e);
            }
        }
    }
}
