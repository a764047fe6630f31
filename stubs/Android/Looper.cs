// Stand-in for Android (Mono.Android): the app's main (UI) thread, a dedicated thread that runs
// queued work in order, as Android's main Looper does, with a SynchronizationContext so that
// awaits started on it come back to it.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Host
{
    /// <summary>
    /// Runs queued actions one at a time, in order, on a single background thread started on first
    /// use, with a SynchronizationContext that posts back to that thread. Unlike Android's main
    /// looper, an action that throws is handed to AndroidHost.ReportCrash and the loop goes on
    /// rather than ending the app. WaitIdle lets other threads block until the queue is empty and
    /// no action runs.
    /// </summary>
    internal static class UiThread
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread thread;
        static bool busy;

        internal static bool IsCurrent => Thread.CurrentThread == thread;

        static void EnsureStarted()
        {
            lock (gate)
            {
                if (thread != null)
                    return;
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        internal static void Post(Action action)
        {
            EnsureStarted();
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs inline on the UI thread, else queues and waits; rethrows what it throws.</summary>
        internal static void Run(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            System.Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (System.Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Waits until the queue is empty and nothing runs; false on time-out.</summary>
        internal static bool WaitIdle(int timeoutMs)
        {
            if (IsCurrent)
                return true;
            EnsureStarted();
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (gate)
            {
                while (queue.Count > 0 || busy)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(gate, left))
                        return false;
                }
                return true;
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (queue.Count == 0)
                    {
                        busy = false;
                        Monitor.PulseAll(gate);
                        Monitor.Wait(gate);
                    }
                    action = queue.Dequeue();
                    busy = true;
                }
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    AndroidHost.ReportCrash(e);
                }
            }
        }

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
