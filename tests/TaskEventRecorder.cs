/*
 * Collects every task event it is subscribed to and lets a test block until one matches.
 * taskEventReceived adds each event under a lock on the list and wakes any waiters; waitFor checks
 * the whole list under the same lock and sleeps with Monitor.Wait between checks. Test
 * parallelization is switched off for the whole assembly, so tests that share static state run one
 * at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TaskFramework.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Listener that keeps every event it receives and lets a test wait for one.
    /// </summary>
    public class TaskEventRecorder : ITaskListener
    {
        private readonly List<TaskEvent> events = new List<TaskEvent>();

        public void taskEventReceived(TaskEvent taskEvent)
        {
            lock (events)
            {
                events.Add(taskEvent);
                Monitor.PulseAll(events);
            }
        }

        public TaskEvent waitFor(Func<TaskEvent, bool> match, int timeoutMs = 20000)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (events)
            {
                while (true)
                {
                    // Searches the whole list every time, so an event that arrived before the call
                    // also matches. A predicate may call received(), because the monitor is
                    // reentrant.
                    TaskEvent found = events.FirstOrDefault(match);
                    if (found != null) return found;
                    TimeSpan left = deadline - DateTime.UtcNow;
                    // Fails the test once the deadline passes. Monitor.Wait can wake early, so the
                    // remaining time is recomputed on every loop.
                    Assert.True(left > TimeSpan.Zero, "the awaited task event did not arrive");
                    Monitor.Wait(events, left);
                }
            }
        }

        public List<TaskEvent> received()
        {
            lock (events) return events.ToList();
        }
    }
}
