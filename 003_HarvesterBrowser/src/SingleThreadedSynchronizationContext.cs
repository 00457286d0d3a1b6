using System;
using System.Collections.Concurrent;
using System.Threading;

namespace HarvesterBrowser
{
    /// <summary>
    /// Queue of work posted from any thread and run, one item per ExecuteNextWorkItem call, by the
    /// thread it was made for (the IE pool's thread, from its timer).
    /// </summary>
    public class SingleThreadedSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<Tuple<SendOrPostCallback, Object>> _items = new ConcurrentQueue<Tuple<SendOrPostCallback, Object>>();

        private readonly Thread _thread;

        public SingleThreadedSynchronizationContext(Thread thread)
        {
            _thread = thread;
        }

        public Int32 ItemsCount
        {
            get
            {
                return _items.Count;
            }
        }

        public Boolean HasWorkItems
        {
            get
            {
                return !_items.IsEmpty;
            }
        }

        public override void Post(SendOrPostCallback d, Object state)
        {
            _items.Enqueue(Tuple.Create(d, state));
        }

        /// <summary>
        /// Runs the oldest item, if any. Only the context's own thread may run work.
        /// </summary>
        public void ExecuteNextWorkItem()
        {
            if (Thread.CurrentThread != _thread)
                throw new InvalidOperationException("Work items run on the context's own thread");

            Tuple<SendOrPostCallback, Object> item;
            if (_items.TryDequeue(out item))
                item.Item1(item.Item2);
        }
    }
}
