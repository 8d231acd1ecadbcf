// Stand-in for Android's main looper: one thread runs lifecycle calls, touches and every async continuation.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Host
{
    public sealed class Looper : SynchronizationContext
    {
        static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(500);
        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        int operations;
        DateTime lastWork = DateTime.UtcNow;
        public Func<bool> WaitingForUser = () => false;
        public Action<Exception> Crash = e => { };

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                lastWork = DateTime.UtcNow;
                Monitor.PulseAll(gate);
            }
        }

        public void Post(Action action) => Post(s => action(), null);

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            lock (gate) { lastWork = DateTime.UtcNow; Monitor.PulseAll(gate); }
        }

        /// <summary>Runs posted work until idle: nothing queued for the settle time and no async void operation
        /// outstanding (or only ones that wait for the user), or until the limit.</summary>
        public void Pump(TimeSpan limit)
        {
            var old = Current;
            SetSynchronizationContext(this);
            var end = DateTime.UtcNow + limit;
            lock (gate) lastWork = DateTime.UtcNow;
            try
            {
                // Unlike Android's Looper.loop, which runs until quit, this loop returns once the
                // queue has stayed empty for the settle time with no outstanding operation, or at
                // the limit.
                while (true)
                {
                    (SendOrPostCallback, object) item;
                    lock (gate)
                    {
                        if (queue.Count == 0)
                        {
                            var now = DateTime.UtcNow;
                            if ((operations <= 0 || WaitingForUser()) && now - lastWork >= Settle || now >= end) return;
                            Monitor.Wait(gate, 20);
                            continue;
                        }
                        item = queue.Dequeue();
                    }
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Crash(e); }
                    lock (gate) lastWork = DateTime.UtcNow;
                }
            }
            finally { SetSynchronizationContext(old); }
        }
    }
}
