/*
 * Keeps payloads in one process-wide FIFO queue shared by the singleton; Enqueue caps it at
 * NetworkPersistorUtils.MaxBufferSize by dropping the oldest payload, and Dequeue returns null
 * instead of blocking when the queue is empty.
 */
using System.Collections.Concurrent;
using IxsaRix.LogUtils;
using System;

namespace IxsaRix.NetworkPersistor
{
    class Archiver
    {
        internal static Archiver getInstance()
        {
            return instance;
        }

        internal string Dequeue()
        {
            try{
                // Take would block on an empty queue, so the count is checked first.
                if (queue.Count > 0)
                {
                    return queue.Take();
                }
            }catch(Exception e){
                LoggerUtils.handleException(e);
            }
            return null;
        }

        internal void Enqueue(string payload)
        {
            try{
                if (queue.Count < NetworkPersistorUtils.MaxBufferSize)
                {
                    queue.Add(payload);
                }
                else
                {
                    // With the default cap of 110, the oldest payload is taken out first, so the
                    // count stays at 110.
                    queue.Take();
                    queue.Add(payload);
                }
            }catch(Exception e){
                LoggerUtils.handleException(e);
            }
        }
        private static Archiver instance = new Archiver();

        internal static BlockingCollection<string> queue = new BlockingCollection<string>();
    }
}
