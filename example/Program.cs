using System;
using System.Collections.Generic;
using System.Threading;
using TaskFramework.Constants;
using TaskFramework.Core;

namespace Example
{
    /// <summary>
    /// Does a caller's part with each library in turn and prints what came out.
    /// </summary>
    public static class Program
    {
        private class EndListener : ITaskListener
        {
            public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();

            public void taskEventReceived(TaskEvent taskEvent)
            {
                if (taskEvent.getCurrentTaskState() == TaskState.Ended) Ended.Set();
            }
        }

        public static void Main()
        {
            RunCompositeTask();
        }

        private static LordevelSyncTask Step(string key, string value)
        {
            return new LordevelSyncTask(null, (task, output, error) =>
            {
                output[key] = value;
                foreach (KeyValuePair<string, object> input in task.InputContext) output["from " + input.Key] = input.Value;
                task.stop();
            });
        }

        private static void RunCompositeTask()
        {
            LordevelSyncTask fetch = Step("fetched", "header");
            LordevelSyncTask read = Step("read", "body");
            LordevelSyncTask join = Step("joined", "header+body");
            LordevelSyncTask composite = new LordevelSyncTask("composite");
            composite.addDependencyBetween(fetch, join);
            composite.addDependencyBetween(read, join);
            EndListener listener = new EndListener();
            composite.subscribeForTaskUpdates(listener);
            composite.start();
            listener.Ended.Wait(TimeSpan.FromSeconds(30));
            Console.WriteLine("Task framework: composite task " + composite.getState + ", output:");
            foreach (KeyValuePair<string, object> entry in composite.OutputContext)
            {
                Console.WriteLine("  " + entry.Key + " = " + entry.Value);
            }
        }
    }
}
