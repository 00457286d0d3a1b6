/*
 * Thread-safe object pool. Free objects wait in a ConcurrentQueue, handed-out ones are tracked in
 * a ConcurrentDictionary used as a set, and _counter counts objects generated since the last
 * Clear. GetObject reuses a free object or calls the generator, and PutObject moves an object
 * back. Clear and Dispose dispose both free and handed-out objects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace HarvesterBrowser
{
    public class PoolObjects<T> : IDisposable where T : class, IDisposable
    {
        private Int32 _counter;
        private Boolean _disposed;

        private ConcurrentQueue<T> _objects;
        private ConcurrentDictionary<T, Int32> _takenObjects;

        private Func<T> _objectGenerator;

        public Int32 Taken
        {
            get
            {
                // Handed-out count is created minus free, so 5 created with 2 queued gives 3.
                return _counter - _objects.Count;
            }
        }

        public PoolObjects(Func<T> objectGenerator)
        {
            if (objectGenerator == null)                                                             throw new ArgumentNullException("objectGenerator");
            _objects = new ConcurrentQueue<T>();
            _takenObjects = new ConcurrentDictionary<T, Int32>();
            _objectGenerator = objectGenerator;
        }

        public T GetObject()
        {
            T Result = default(T);

            // Loops until it has a non-null object, so a null from the generator makes it try
            // again.
            while (Result == null)
                if (_objects.TryDequeue(out Result) == false)
                {
                    // Counted so Taken includes the new object.
                    Interlocked.Increment(ref _counter);

                    Result = _objectGenerator();
                }

            // The value is unused because the dictionary serves as a set; TryAdd ignores an object
            // already present.
            _takenObjects.TryAdd(Result, 0);

            return Result;
        }

        public void PutObject(T item)
        {
            // The result of the removal is not checked; the object is queued either way.
            _takenObjects.TryRemove(item, out _);
            _objects.Enqueue(item);
        }

        public IEnumerable<T> TakenObjects
        {
            get
            {
                return _takenObjects.Keys;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes every object but leaves the pool usable by resetting the queue, set and
        /// counter.
        /// </summary>
        public void Clear()
        {
            foreach(T item in _takenObjects.Keys)
                item.Dispose();

            foreach (T item in _objects)
                item.Dispose();

            _objects = new ConcurrentQueue<T>();
            _takenObjects.Clear();
            _counter = 0;
        }

        /// <summary>
        /// Clear runs only once; afterwards both collections are null.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                Clear();

                _objects = null;
                _takenObjects = null;

                _disposed = true;
            }
        }
    }
}
