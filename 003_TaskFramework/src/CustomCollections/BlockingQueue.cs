using System;
using System.Threading;
using System.Collections.Generic;

namespace TaskFramework.CustomCollections
{
    /// <summary>
    /// Unbounded producer/consumer queue: Enqueue never blocks, Dequeue blocks until an item is
    /// available. Null items are rejected.
    /// </summary>
    class BlockingQueue<T> : IDisposable
    {
        public void Enqueue(T data)
        {
            if (data == null) throw new ArgumentNullException("data");
            lock (_queue)
            {
                _queue.Enqueue(data);
            }
            // Released after the lock so a woken consumer can take the lock at once; one release
            // per enqueued item keeps the count equal to the queue length.
            _semaphore.Release();
        }
        public T Dequeue()
        {
            // Waiting outside the lock lets producers keep enqueuing while consumers block.
            _semaphore.WaitOne();
            lock (_queue)
            {
                return _queue.Dequeue();
            }
        }

        private Queue<T> _queue = new Queue<T>();
        private Semaphore _semaphore = new Semaphore(0, int.MaxValue);

        void IDisposable.Dispose()
        {
            if (_semaphore != null)
            {
                _semaphore.Release();
                _semaphore = null;
            }
        }
    }
}
