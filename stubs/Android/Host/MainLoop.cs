// Stand-in for Android's main-thread looper: one thread runs posted actions and timers in order; its SynchronizationContext brings awaits back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace QuabeVik.Stubs.Host
{
    public class MainLoop
    {
        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<LoopTimer> timers = new List<LoopTimer>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Thread thread;
        private long lastActivity;
        private bool busy;

        public MainLoop(Action<Exception> crashed)
        {
            Crashed = crashed;
            // The loop runs on a background thread, so the process can end while it still waits;
            // on Android the main looper runs on the process's own main thread.
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public Action<Exception> Crashed { get; set; }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new LoopTimer { Interval = interval, Callback = callback, Due = clock.Elapsed + interval });
                Monitor.PulseAll(gate);
            }
        }

        public T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() =>
        {
            action();
            return 0;
        });

        // Waits until the loop has had nothing to do for quietMs (work on other threads may still post to it), at most maxMs.
        public void Settle(int quietMs = 250, int maxMs = 5000)
        {
            var waited = Stopwatch.StartNew();
            while (waited.ElapsedMilliseconds < maxMs)
            {
                Thread.Sleep(25);
                lock (gate)
                {
                    if (!busy && queue.Count == 0 && clock.ElapsedMilliseconds - lastActivity >= quietMs)
                    {
                        return;
                    }
                }
            }
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new LoopContext(this));
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    while (next == null)
                    {
                        // Queued actions always go ahead of timers, even timers already due,
                        // whereas an Android looper orders its messages by due time.
                        if (queue.Count > 0)
                        {
                            next = queue.Dequeue();
                            break;
                        }
                        LoopTimer timer = null;
                        foreach (var t in timers)
                        {
                            timer = timer == null || t.Due < timer.Due ? t : timer;
                        }
                        if (timer != null && timer.Due <= clock.Elapsed)
                        {
                            timers.Remove(timer);
                            next = () => RunTimer(timer);
                        }
                        else
                        {
                            Monitor.Wait(gate, timer == null ? Timeout.InfiniteTimeSpan : timer.Due - clock.Elapsed);
                        }
                    }
                    busy = true;
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    // Here an exception from an action or timer goes to Crashed and the loop goes
                    // on, whereas on Android an uncaught exception on the main thread ends the
                    // process.
                    Crashed?.Invoke(e);
                }
                lock (gate)
                {
                    busy = false;
                    lastActivity = clock.ElapsedMilliseconds;
                }
            }
        }

        private void RunTimer(LoopTimer timer)
        {
            if (timer.Callback())
            {
                lock (gate)
                {
                    timer.Due = clock.Elapsed + timer.Interval;
                    timers.Add(timer);
                }
            }
        }

        private class LoopTimer
        {
            public TimeSpan Interval, Due;
            public Func<bool> Callback;
        }

        private class LoopContext : SynchronizationContext
        {
            private readonly MainLoop loop;

            public LoopContext(MainLoop loop)
            {
                this.loop = loop;
            }

            public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => loop.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
