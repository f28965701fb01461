// Stand-in for Silverlight's Dispatcher and DispatcherSynchronizationContext: one UI thread and a queue the host pumps.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// Work queued from any thread and run, one item at a time, on the UI thread by RunOne.
    /// </summary>
    public sealed class Dispatcher
    {
        static readonly object _sync = new object();
        static Dispatcher _main;
        static bool _installed;

        readonly Queue<Action> _queue = new Queue<Action>();
        readonly Thread _thread;

        Dispatcher(Thread thread)
        {
            _thread = thread;
        }

        /// <summary>
        /// The UI dispatcher; without Install it belongs to the first thread that asks.
        /// </summary>
        public static Dispatcher Main
        {
            get
            {
                lock (_sync)
                {
                    return _main ?? (_main = new Dispatcher(Thread.CurrentThread));
                }
            }
        }

        /// <summary>
        /// Host: makes the calling thread the UI thread and installs the synchronization context.
        /// </summary>
        public static Dispatcher Install()
        {
            lock (_sync)
            {
                _main = new Dispatcher(Thread.CurrentThread);
                _installed = true;
            }

            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(_main));

            return _main;
        }

        // Dependency objects may be written only on the UI thread once the host has installed it.
        internal static bool IsUIThreadOrNone
        {
            get { return !_installed || _main.CheckAccess(); }
        }

        // Items waiting to run.
        public int Pending
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public void BeginInvoke(Action a)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }

            lock (_queue)
            {
                _queue.Enqueue(a);
                Monitor.PulseAll(_queue);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }

            BeginInvoke(() =>
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                }
            });
        }

        /// <summary>
        /// Host: waits up to timeoutMs (-1: no limit) for an item and runs it; false when none
        /// came. An exception the item lets escape goes to Application.UnhandledException and is
        /// thrown on when the application leaves it unhandled.
        /// </summary>
        public bool RunOne(int timeoutMs)
        {
            if (!CheckAccess())
            {
                throw new InvalidOperationException("RunOne must be called on the dispatcher's thread.");
            }

            Action item;

            lock (_queue)
            {
                if (_queue.Count == 0 && !Monitor.Wait(_queue, timeoutMs))
                {
                    return false;
                }

                if (_queue.Count == 0)
                {
                    return false;
                }

                item = _queue.Dequeue();
            }

            try
            {
                item();
            }
            catch (Exception e)
            {
                if (!Application.ReportUnhandledException(e))
                {
                    throw;
                }
            }

            return true;
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext() : this(Dispatcher.Main)
        {
        }

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(() => d(state));
        }
    }
}
