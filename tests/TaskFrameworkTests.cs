/*
 * Checks how LordevelSyncTask composes subtasks. Dependencies decide start order, a prerequisite's
 * output becomes its dependent's input, and only subtasks nothing depends on write to the parent's
 * output. A subtask's error is wrapped into the parent's error context. Building the tree is
 * checked for the cases it refuses, and state changes for the previous and current state each
 * event reports. Completion is observed through TaskEventRecorder events, not through the return
 * of start.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TaskFramework.Constants;
using TaskFramework.Core;
using TaskFramework.Exceptions;
using Xunit;

namespace Tests
{
    public class TaskFrameworkTests
    {
        /// <summary>
        /// Builds a task with no input check whose execute block runs the optional callback, writes
        /// its own name into its output under key, and stops itself; the tests rely on stop ending
        /// the task.
        /// </summary>
        private static LordevelSyncTask leaf(string key, Action<LordevelSyncTask> beforeStop = null)
        {
            return new LordevelSyncTask(null, (task, output, error) =>
            {
                beforeStop?.Invoke(task);
                output[key] = task.getName();
                task.stop();
            });
        }

        [Fact]
        public void CompositeTaskRunsSubtasksInDependencyOrderAndAgainAfterEnded()
        {
            // The second task's callback reads round, so the loop below must advance this variable
            // for the callback to know which round it is in.
            int round = 0;
            bool secondDoneWhenThirdStarted = false;
            Dictionary<string, object> thirdInput = null;
            ManualResetEventSlim thirdStarted = new ManualResetEventSlim();
            bool secondDone = false;
            // first and second have no dependency between them; third depends on both.
            LordevelSyncTask first = leaf("first");
            LordevelSyncTask second = leaf("second", task =>
            {
                // In the second round the second task lingers, so a third task started too early
                // would be seen.
                if (round == 2) thirdStarted.Wait(1000);
                // Writes into the second task's input; the assertions below show this key never
                // appears in the first task's input.
                task.InputContext["written by second"] = true;
                secondDone = true;
            });
            LordevelSyncTask third = leaf("third", task =>
            {
                // Records whether second had already finished at the moment third began; the value
                // is checked after the run.
                secondDoneWhenThirdStarted = secondDone;
                // Snapshots the context at start, so the assertions see exactly what third
                // received.
                thirdInput = new Dictionary<string, object>(task.InputContext);
                thirdStarted.Set();
            });
            // Set before start; the assertions show this key is kept alongside the one the parent
            // adds.
            first.InputContext["own"] = "first's";
            LordevelSyncTask parent = new LordevelSyncTask("parent");
            parent.InputContext["shared"] = "parent's";
            parent.addDependencyBetween(first, third);
            parent.addDependencyBetween(second, third);
            TaskEventRecorder recorder = new TaskEventRecorder();
            parent.subscribeForTaskUpdates(recorder);

            for (round = 1; round <= 2; round++)
            {
                // Reset each round, so values left from round one cannot satisfy round two's
                // checks.
                secondDone = false;
                thirdStarted.Reset();
                // Ended events from earlier rounds stay in the recorder. Counting them first lets
                // the wait below match only a new one; in round two, endedBefore already includes
                // round one's events, so finding an Ended event would not be enough on its own.
                int endedBefore = recorder.received().FindAll(e => e.getCurrentTaskState() == TaskState.Ended).Count;
                parent.start();
                recorder.waitFor(e => e.getCurrentTaskState() == TaskState.Ended
                    && recorder.received().FindAll(x => x.getCurrentTaskState() == TaskState.Ended).Count > endedBefore);

                Assert.Equal(TaskState.Ended, parent.getState);
                Assert.True(secondDoneWhenThirdStarted);
                // The prerequisite's output (key "first", holding the task's name) arrives in the
                // dependent's input.
                Assert.Equal(first.getName(), thirdInput["first"]);
                Assert.True(thirdInput.ContainsKey("second"));
                // Only third, which nothing depends on, writes to the parent's output.
                Assert.True(parent.OutputContext.ContainsKey("third"));
                Assert.False(parent.OutputContext.ContainsKey("first"));
                // An initial subtask keeps its own input beside the parent's, and no sibling shares it.
                Assert.Equal("first's", first.InputContext["own"]);
                Assert.Equal("parent's", first.InputContext["shared"]);
                Assert.False(first.InputContext.ContainsKey("written by second"));
            }
            List<TaskEvent> events = recorder.received();
            // Across both rounds, the recorder saw the NotStarted-to-Started and Started-to-Ended
            // transitions.
            Assert.Contains(events, e => e.getPreviousTaskState() == TaskState.NotStarted && e.getCurrentTaskState() == TaskState.Started);
            Assert.Contains(events, e => e.getPreviousTaskState() == TaskState.Started && e.getCurrentTaskState() == TaskState.Ended);
        }

        [Fact]
        public void BuildingTheTreeRefusesWhatBreaksIt()
        {
            LordevelSyncTask parent = new LordevelSyncTask("parent");
            // Fills the parent to exactly TaskConstants.MAX_NUMBER_OF_SUBTASKS, so one more is
            // refused.
            for (int i = 0; i < TaskConstants.MAX_NUMBER_OF_SUBTASKS; i++)
            {
                parent.addSubTask(new LordevelSyncTask());
            }
            Assert.Throws<TooManySubTasksException>(() => parent.addSubTask(new LordevelSyncTask()));
            // A task already present is no new subtask, also when the list is full.
            parent.addSubTask(parent.SubTasks[0]);
            // Duplicates within a single list are accepted without an exception.
            parent.addSubTasks(new List<LordevelSyncTask> { parent.SubTasks[1], parent.SubTasks[1] });

            LordevelSyncTask root = new LordevelSyncTask("root");
            LordevelSyncTask child = new LordevelSyncTask("child");
            LordevelSyncTask other = new LordevelSyncTask("other");
            root.addSubTask(child);
            // A task that already has a parent cannot be added under another one.
            Assert.Throws<InvalidSubtaskException>(() => other.addSubTask(child));
            // Adding an ancestor below its own descendant, or a task below itself, would close a
            // loop.
            Assert.Throws<CyclicParentChildHierarchyException>(() => child.addSubTask(root));
            Assert.Throws<CyclicParentChildHierarchyException>(() => other.addSubTask(other));

            LordevelSyncTask a = new LordevelSyncTask("a");
            LordevelSyncTask b = new LordevelSyncTask("b");
            LordevelSyncTask c = new LordevelSyncTask("c");
            root.addDependencyBetween(a, b);
            root.addDependencyBetween(b, c);
            // A self-dependency counts as a cycle and carries the cyclic-dependency error code.
            CyclicDependencyException self = Assert.Throws<CyclicDependencyException>(() => root.addDependencyBetween(a, a));
            Assert.Equal(TaskErrorCodes.TASK_SUBTASK_CYCLIC_DEPENDENCY_ERROR_CODE, self.getErrorCode);
            // c -> a would close the chain a -> b -> c into a loop.
            Assert.Throws<CyclicDependencyException>(() => root.addDependencyBetween(c, a));
            // The refused edge left nothing behind: c -> a can still be refused, a -> c is allowed.
            root.addDependencyBetween(a, c);
            // No dependency exists between a and other.
            Assert.Throws<InvalidDependencyException>(() => root.removeDependencyBetween(a, other));

            // The execute block never stops the task, so it stays Started and the structure
            // changes below meet a running task.
            LordevelSyncTask started = new LordevelSyncTask(null, (task, output, error) => { });
            TaskEventRecorder recorder = new TaskEventRecorder();
            started.subscribeForTaskUpdates(recorder);
            started.start();
            recorder.waitFor(e => e.getCurrentTaskState() == TaskState.Started);
            // Once a task has started, neither its subtasks nor its dependencies may change.
            Assert.Throws<TaskAlreadyStartedException>(() => started.addSubTask(new LordevelSyncTask()));
            Assert.Throws<TaskAlreadyStartedException>(() => started.removeAllDependencies());
        }

        [Fact]
        public void RemovingDependenciesOfATaskFreesItToStartFirst()
        {
            LordevelSyncTask parent = new LordevelSyncTask("parent");
            LordevelSyncTask a = leaf("a");
            LordevelSyncTask b = leaf("b");
            parent.addDependencyBetween(a, b);
            // Removing a task that is not a subtask does not throw.
            parent.removeSubTask(new LordevelSyncTask("stranger"));
            // The dependency goes, but both tasks remain subtasks of the parent.
            parent.removeDependencyBetween(a, b);
            TaskEventRecorder recorder = new TaskEventRecorder();
            parent.subscribeForTaskUpdates(recorder);
            parent.start();
            recorder.waitFor(e => e.getCurrentTaskState() == TaskState.Ended);
            // Both are leaves now, so both outputs reach the parent.
            Assert.True(parent.OutputContext.ContainsKey("a"));
            Assert.True(parent.OutputContext.ContainsKey("b"));
        }

        private static void runToEnd(LordevelSyncTask parent)
        {
            // A new recorder per run sees only that run's events, so the first Ended event it gets
            // belongs to this run; unsubscribing afterwards keeps later runs from feeding it.
            TaskEventRecorder recorder = new TaskEventRecorder();
            parent.subscribeForTaskUpdates(recorder);
            parent.start();
            recorder.waitFor(e => e.getCurrentTaskState() == TaskState.Ended);
            parent.unsubscribeForTaskUpdates(recorder);
        }

        [Fact]
        public void RemovingASubtaskKeepsTheDependenciesOfTheOthers()
        {
            // Runs the same scenario with the single-task and the list form of removal.
            foreach (bool asList in new[] { false, true })
            {
                bool yDone = false;
                bool yDoneWhenZStarted = false;
                Dictionary<string, object> zInput = null;
                LordevelSyncTask w = leaf("w");
                LordevelSyncTask x = leaf("x");
                LordevelSyncTask y = leaf("y", task => yDone = true);
                LordevelSyncTask z = leaf("z", task =>
                {
                    yDoneWhenZStarted = yDone;
                    zInput = new Dictionary<string, object>(task.InputContext);
                });
                LordevelSyncTask parent = new LordevelSyncTask("parent");
                parent.addSubTasks(new List<LordevelSyncTask> { w, x });
                // y -> z is added after w and x, so removing those two must not disturb it.
                parent.addDependencyBetween(y, z);
                if (asList)
                {
                    // With the list form both w and x go; otherwise w stays as an independent
                    // subtask.
                    parent.removeSubTasks(new List<LordevelSyncTask> { w, x });
                }
                else
                {
                    parent.removeSubTask(x);
                }
                runToEnd(parent);

                Assert.True(yDoneWhenZStarted);
                // z still gets y's output as input, so the dependency survived the removal.
                Assert.Equal(y.getName(), zInput["y"]);
            }
        }

        [Fact]
        public void DependenciesOnASubtaskAddedAfterARunCanBeAddedAndRemoved()
        {
            bool bDone = false;
            bool bDoneWhenCStarted = false;
            LordevelSyncTask a = leaf("a");
            LordevelSyncTask b = leaf("b", task => bDone = true);
            LordevelSyncTask c = leaf("c", task => bDoneWhenCStarted = bDone);
            LordevelSyncTask parent = new LordevelSyncTask("parent");
            // c is not a subtask yet; it joins later, through a dependency added after a run.
            parent.addDependencyBetween(a, b);
            runToEnd(parent);

            // Reset so the check below reflects only the second run.
            bDone = false;
            parent.addDependencyBetween(b, c);
            runToEnd(parent);
            Assert.True(bDoneWhenCStarted);
            // b now has a dependent, so its output no longer reaches the parent.
            Assert.False(parent.OutputContext.ContainsKey("b"));

            parent.removeDependencyBetween(b, c);
            parent.removeDependencyBetween(c, a);
            runToEnd(parent);
            // b is a leaf again, so its output reaches the parent.
            Assert.True(parent.OutputContext.ContainsKey("b"));
            Assert.True(parent.OutputContext.ContainsKey("c"));
        }

        [Fact]
        public void InvalidInputErrorsTheSubtaskAndNestsInTheParent()
        {
            // An input check that throws InvalidTaskInputException leaves the subtask Errored,
            // with that exception in its error context.
            LordevelSyncTask bad = new LordevelSyncTask(
                task => throw new InvalidTaskInputException(task.getName(), task.getID(), new ArgumentException("bad input")),
                (task, output, error) => task.stop());
            LordevelSyncTask parent = new LordevelSyncTask("parent");
            parent.addSubTask(bad);
            TaskEventRecorder recorder = new TaskEventRecorder();
            parent.subscribeForTaskUpdates(recorder);
            parent.start();
            recorder.waitFor(e => e.getCurrentTaskState() == TaskState.Errored);

            Assert.Equal(TaskState.Errored, bad.getState);
            // ErrorContext keeps a List<Exception> under TaskConstants.ERROR_CONTEXT; the first
            // entry is the exception that was thrown.
            TaskException own = (TaskException)((List<Exception>)bad.ErrorContext[TaskConstants.ERROR_CONTEXT])[0];
            Assert.Equal(TaskErrorCodes.TASK_INVALID_INPUT_ERROR_CODE, own.getErrorCode);
            // The parent's entry is a new exception with the nested error code and the subtask's
            // name, and its InnerException is the very object the subtask holds.
            TaskException nested = (TaskException)((List<Exception>)parent.ErrorContext[TaskConstants.ERROR_CONTEXT])[0];
            Assert.Equal(TaskErrorCodes.TASK_NESTED_ERROR_CODE, nested.getErrorCode);
            Assert.Equal(bad.getName(), nested.getTaskName);
            Assert.Same(own, nested.InnerException);

            // Any other exception from the execute block errors the task too.
            InvalidOperationException thrown = new InvalidOperationException("execute failed");
            // This time the exception comes from the execute block rather than from an input
            // check.
            LordevelSyncTask failing = new LordevelSyncTask(null, (task, output, error) => throw thrown);
            LordevelSyncTask failingParent = new LordevelSyncTask("failing parent");
            failingParent.addSubTask(failing);
            TaskEventRecorder failingRecorder = new TaskEventRecorder();
            failingParent.subscribeForTaskUpdates(failingRecorder);
            failingParent.start();
            failingRecorder.waitFor(e => e.getCurrentTaskState() == TaskState.Errored);
            // The subtask stores the thrown object itself, while the parent wraps it as an
            // InnerException.
            Assert.Same(thrown, ((List<Exception>)failing.ErrorContext[TaskConstants.ERROR_CONTEXT])[0]);
            Assert.Same(thrown, ((List<Exception>)failingParent.ErrorContext[TaskConstants.ERROR_CONTEXT])[0].InnerException);
        }

        [Fact]
        public void PauseResumeAndStopNotifyWithPreviousAndCurrentState()
        {
            LordevelSyncTask task = new LordevelSyncTask("task");
            TaskEventRecorder recorder = new TaskEventRecorder();
            task.subscribeForTaskUpdates(recorder);
            // None of these calls needs start first: pause works from NotStarted, and resume moves
            // a paused task to Started.
            task.pause();
            task.resume();
            task.stop();
            // Each event carries both the state before and the state after, so the three
            // transitions can be told apart in the recorded list whatever order they are awaited
            // in.
            recorder.waitFor(e => e.getPreviousTaskState() == TaskState.NotStarted && e.getCurrentTaskState() == TaskState.Paused);
            recorder.waitFor(e => e.getPreviousTaskState() == TaskState.Paused && e.getCurrentTaskState() == TaskState.Started);
            recorder.waitFor(e => e.getPreviousTaskState() == TaskState.Started && e.getCurrentTaskState() == TaskState.Ended);
            Assert.Equal(TaskState.Ended, task.getState);
        }
    }
}
