/*
 * A thread-safe queue whose Dequeue blocks until an item is available. The semaphore counts queued
 * items: Enqueue adds under the queue lock and then releases one permit, and Dequeue waits for a
 * permit before taking the item under the lock. _waiting counts blocked consumers so that Dispose
 * can release all of them at once; a consumer woken with nothing queued throws
 * ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace TaskFramework.CustomCollections
{
    class BlockingQueue<T> : IDisposable
    {
        public void Enqueue(T data)
        {
            if (data == null) throw new ArgumentNullException("data");
            lock (_queue)
            {
                _queue.Enqueue(data);
            }
            // Released after the lock is left, so a woken consumer does not wait on the lock the
            // producer still holds.
            _semaphore.Release();
        }
        public T Dequeue()
        {
            // Counted before blocking, so Dispose knows how many permits to release.
            Interlocked.Increment(ref _waiting);
            _semaphore.WaitOne();
            Interlocked.Decrement(ref _waiting);
            lock (_queue)
            {
                // Only Dispose wakes a consumer with nothing queued.
                if (_queue.Count == 0) throw new ObjectDisposedException(GetType().Name);
                return _queue.Dequeue();
            }
        }

        private Queue<T> _queue = new Queue<T>();
        private Semaphore _semaphore = new Semaphore(0, int.MaxValue);
        private int _waiting;

        /// <summary>
        /// As an explicit interface implementation, this can be called only through an IDisposable
        /// reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_semaphore != null)
            {
                // Wakes every consumer blocked in Dequeue, then closes the handle.
                if (_waiting > 0) _semaphore.Release(_waiting);
                _semaphore.Dispose();
                _semaphore = null;
            }
        }
    }
}
