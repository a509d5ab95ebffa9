// Replacement of the Dispatch library's SerialQueue (not served here): runs actions one at a time, in order, on the thread pool.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dispatch
{
    [Flags]
    public enum SerialQueueFeatures
    {
        None = 0,
        SynchronizationContext = 1
    }

    public class SerialQueue
    {
        private readonly object sync = new object();
        private readonly TaskScheduler scheduler;
        private readonly SerialQueueFeatures features;
        private Task tail = Task.CompletedTask;

        public SerialQueue(TaskScheduler scheduler, SerialQueueFeatures features)
        {
            this.scheduler = scheduler ?? TaskScheduler.Default;
            this.features = features;
        }

        /// <summary>
        /// Queues the action after every earlier one; its exception, if any, stays in the returned task.
        /// With SynchronizationContext, awaits inside the action resume on this queue.
        /// </summary>
        public Task DispatchAsync(Action action)
        {
            lock (sync)
            {
                tail = tail.ContinueWith(_ =>
                {
                    if ((features & SerialQueueFeatures.SynchronizationContext) != 0)
                    {
                        SynchronizationContext.SetSynchronizationContext(new QueueContext(this));
                    }
                    action();
                }, CancellationToken.None, TaskContinuationOptions.None, scheduler);
                return tail;
            }
        }

        private class QueueContext : SynchronizationContext
        {
            private readonly SerialQueue queue;

            public QueueContext(SerialQueue queue)
            {
                this.queue = queue;
            }

            public override void Post(SendOrPostCallback d, object state) => queue.DispatchAsync(() => d(state));
        }
    }
}
