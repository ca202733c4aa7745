/*
 * Thread-safe first-in, first-out queue of statement batches, built on a BlockingCollection.
 * Listener callbacks add to it and the persister's background loop takes from it. Errors from
 * adding are reported rather than thrown, and Dispose drains whatever is left before releasing the
 * collection.
 */
using IxsaRix.LogUtils;
using IxsaRix.Logstmt;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace IxsaRix.LogPersisters
{
    class PersisterQueue : IDisposable
    {
        BlockingCollection<List<LogStatement>> queue;
        internal PersisterQueue()
        {
            queue = new BlockingCollection<List<LogStatement>>();
        }

        internal void enqueue(List<LogStatement> statements)
        {
            try
            {
                // After CompleteAdding or Dispose, Add throws; the catch reports it, so a late log
                // call does not raise into the caller.
                queue.Add(statements);
            }
            catch(Exception e)
            {
                LoggerUtils.handleException(e);
            }
        }

        internal List<LogStatement> dequeue()
        {
            // Blocks until a batch is available; throws InvalidOperationException once adding is
            // complete and the queue is empty.
            return queue.Take();
        }

        internal Boolean IsCompleted
        {
            get { return queue.IsCompleted; }
        }

        internal void CompleteAdding()
        {
            queue.CompleteAdding();
        }

        private void Clear()
        {
            try
            {
                // Batches still queued at Dispose are taken and dropped, not written.
                while (queue.Count > 0)
                {
                    queue.Take();
                }
            }
            catch (Exception e)
            {
                LoggerUtils.handleException(e);
            }
        }

        public void Dispose()
        {
            Clear();
            queue.Dispose();
            queue = null;
        }
    }
}
