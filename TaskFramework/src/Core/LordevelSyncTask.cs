/*
 * Runs a task asynchronously and, by default, runs its subtasks as a dependency graph. Subtasks
 * with no prerequisites start first with a copy of this task's input. Each subtask reports back
 * through taskEventReceived, and a dependent starts once every prerequisite has ended, fed their
 * merged outputs. A subtask's position in the list is its index into both dependencyMatrix and
 * taskBitMap, so adds, removes and dependency edits keep the three aligned. Structure may change
 * only while canStartTask holds. An ended subtask with no dependents merges its output upward, and
 * the task ends once all bits are set; a subtask error is wrapped into this task's errors and
 * marks it Errored.
 */
using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using TaskFramework.Constants;
using TaskFramework.Exceptions;
using TaskFramework.Utils;
using TaskFramework.Utils.JAMA;
using CollectionUtility;
using System.Collections.Generic;
          
namespace TaskFramework.Core
{
    /// <summary>
    /// Implements the listener itself so that it can subscribe to the subtasks it starts.
    /// </summary>
    public class LordevelSyncTask : ITaskListener
    {
        private String ID;
        private String name;

        public ReadOnlyList<LordevelSyncTask> SubTasks {get;}
        /// <summary>
        /// Order matters: index i here is row and column i of dependencyMatrix and bit i of
        /// taskBitMap, and a removal shifts every later index down by one.
        /// </summary>
        private List<LordevelSyncTask> subTasks;

        /// <summary>
        /// Replaced wholesale by the parent when this task is started as a dependent subtask.
        /// </summary>
        public Dictionary<string, Object> InputContext { get; set; }
        protected Dictionary<string, Object> outputContext;
        protected Dictionary<string, Object> errorContext;

        /// <summary>
        /// Builds a new wrapper on every read over the live outputContext.
        /// </summary>
        public ReadOnlyDictionary<string, object> OutputContext => new ReadOnlyDictionary<string, object>(outputContext);

        public ReadOnlyDictionary<string, object> ErrorContext => new ReadOnlyDictionary<string, object>(errorContext);

        /// <summary>
        /// When set, start calls this instead of validateInput.
        /// </summary>
        public Action<LordevelSyncTask> ValidateInputBlock;
        /// <summary>
        /// When set, start calls this instead of execute, passing this task and its own output and
        /// error dictionaries directly.
        /// </summary>
        public Action<LordevelSyncTask, Dictionary<string, object>, Dictionary<string, Object>> ExecuteBlock;

        /// <summary>
        /// One bit per subtask index, set as that subtask ends and reset at each start.
        /// </summary>
        protected long taskBitMap;
        private TaskState state;
        /// <summary>
        /// Serializes taskEventReceived, since events from different subtasks arrive on separate
        /// thread-pool tasks.
        /// </summary>
        private Object Lock = new object();
        private Object notificationLock = new object();
        /// <summary>
        /// Tail of the chain of listener callbacks; it starts completed so the first event is
        /// delivered at once.
        /// </summary>
        private Task lastNotification = Task.CompletedTask;

        protected HashSet<ITaskListener> listeners;
        protected DependencyMatrix dependencyMatrix;
        /// <summary>
        /// Starts at the maximum and is set to the actual subtask count at each start.
        /// </summary>
        int numberOfSubTasks;

        /// <summary>
        /// Set by addSubTask and cleared on removal; a task with a parent is refused by any other
        /// parent.
        /// </summary>
        private LordevelSyncTask parentTask;

        public LordevelSyncTask()
        : this("task_" + TaskUtils.generateUniqueID()) {}

        public LordevelSyncTask(String name)
        {
            setID(TaskUtils.generateUniqueID());
            setName(name);
            state = TaskState.NotStarted;

            InputContext = new Dictionary<string, Object>();
            outputContext = new Dictionary<string, Object>();
            errorContext = new Dictionary<string, Object>();
            // The error context always holds one List<Exception> under this key; raiseError and
            // linkChildErrorsToParentTaskErrors cast it back to that type.
            errorContext.AddOrUpdateDictionary<string, object>(TaskConstants.ERROR_CONTEXT, new List<Exception>());

            subTasks = new List<LordevelSyncTask>(); SubTasks = new ReadOnlyList<LordevelSyncTask>(subTasks);

            listeners = new HashSet<ITaskListener>();

            numberOfSubTasks = TaskConstants.MAX_NUMBER_OF_SUBTASKS;
            // The matrix starts at full capacity so that dependencies can be declared before start
            // shrinks it.
            dependencyMatrix = new DependencyMatrix(numberOfSubTasks);
            taskBitMap = 0;
            parentTask = null;
        }

        public LordevelSyncTask(Action<LordevelSyncTask> validateBlock, Action<LordevelSyncTask, Dictionary<string, object>, Dictionary<string, object>> executeBlock)
        : this("task_" + TaskUtils.generateUniqueID())
        {
            ValidateInputBlock = validateBlock;
            ExecuteBlock = executeBlock;
        }

        public LordevelSyncTask getParentTask() => parentTask;

        /// <summary>
        /// These lowercase methods do not override Equals or GetHashCode, so List.Contains, IndexOf
        /// and the listener HashSet compare tasks by reference.
        /// </summary>
        public virtual bool equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is LordevelSyncTask)) return false;
            LordevelSyncTask compTask = (LordevelSyncTask)obj;
            return getID().Equals(compTask.getID());
        }

        public virtual int hashCode() => getID().GetHashCode();

        public virtual String toString() => "< Task: Name-" + getName() + "\nID-" + getID() + " > ";

        public String getID() => this.ID;

        private void setID(String id)
        {
            ID = id;
        }

        public String getName() => this.name;

        private void setName(String name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new System.NullReferenceException("Task name cannot be null or empty or sequence of spaces.");
            }
            this.name = name;
        }

        public TaskState getState => state;

        /// <summary>
        /// Notifies listeners even when the new state equals the old one.
        /// </summary>
        protected void setState(TaskState state)
        {
            TaskState previousState = getState;
            this.state = state;
            taskStateUpdated(previousState, this.state);
        }

        public void addSubTask(LordevelSyncTask task)
        {
            // Checked before the state check, so a started task that is full reports too many
            // subtasks rather than already started. A task already present is no new subtask.
            if (subTasks.Count() >= TaskConstants.MAX_NUMBER_OF_SUBTASKS && !subTasks.Contains(task))
            {
                throw new TooManySubTasksException(getName(), getID());
            }

            // A task that has ended or been cancelled can be restructured and started again; start
            // clears its outputs and bitmap.
            if (canStartTask())
            {
                // Adding a subtask twice is a silent no-op.
                if (subTasks.Contains(task))
                {
                    return;
                }

                if (task.getParentTask() != null)
                {
                    throw new InvalidSubtaskException(getName(), getID());
                }

                if (TaskUtils.haveCommonAncestorTask(this, task))
                {
                    throw new CyclicParentChildHierarchyException(getName(), getID());
                }

                this.subTasks.Add(task);
                // This back-link is what the parent check reads, so through these methods a task
                // belongs to at most one parent at a time.
                task.parentTask = this;
            }
            else
            {
                throw new TaskAlreadyStartedException(getName(), getID());
            }
        }

        public void addSubTasks(List<LordevelSyncTask> tasks)
        {
            // Counts only the tasks that are not subtasks yet, each once.
            if (subTasks.Count() + tasks.Except(subTasks).Count() > TaskConstants.MAX_NUMBER_OF_SUBTASKS)
            {
                // Example: with 48 subtasks and a list of 3 of which 1 is already present, 48 + 2
                // = 50 passes, while 3 new tasks would fail.
                throw new TooManySubTasksException(getName(), getID());
            }

            if (canStartTask())
            {
                // Tasks are added one by one, so when a later task throws, the earlier ones stay
                // added.
                foreach (LordevelSyncTask task in tasks)
                {
                    if (subTasks.Contains(task))
                    {
                        continue;
                    }

                    if (task.getParentTask() != null)
                    {
                        throw new InvalidSubtaskException(getName(), getID());
                    }

                    if (TaskUtils.haveCommonAncestorTask(this, task))
                    {
                        throw new CyclicParentChildHierarchyException(getName(), getID());
                    }

                    this.subTasks.Add(task);
                    task.parentTask = this;
                }
            }
            else
            {
                throw new TaskAlreadyStartedException(getName(), getID());
            }
        }

        public void removeSubTask(LordevelSyncTask task)
        {
            if (canStartTask())
            {
                // The task's row and column are taken out of the matrix while its index is still
                // known; later rows and columns move up with the later subtasks.
                deleteRelatedTaskDependencies(task);
                subTasks.Remove(task);
                task.parentTask = null;
            }
            else
            {
                throw new TaskAlreadyStartedException(getName(), getID());
            }
        }

        public void removeSubTasks(List<LordevelSyncTask> tasks)
        {
            if (canStartTask())
            {
                // Each task's index is looked up afresh, after the earlier removals have already
                // shifted the matrix and the list.
                foreach (LordevelSyncTask task in tasks)
                {
                    deleteRelatedTaskDependencies(task);
                    task.parentTask = null;
                    subTasks.Remove(task);
                }
            }
            else
            {
                throw new TaskAlreadyStartedException(getName(), getID());
            }
        }

        private void deleteRelatedTaskDependencies(LordevelSyncTask task)
        {
            // Uses the task's current list position, so this must run before the task leaves the
            // list.
            dependencyMatrix.removeAllDependenciesForTask(subTasks.IndexOf(task));
        }

        private void taskStateUpdated(TaskState previousState, TaskState currentState)
        {
            sendNotificationToSubscribers(previousState, currentState);
        }

        /// <summary>
        /// Lets execution code announce context changes; listeners can tell this apart from a
        /// transition because the previous and current states are equal.
        /// </summary>
        public void taskContextUpdated()
        {
            sendNotificationToSubscribers(getState, getState);
        }

        private void sendNotificationToSubscribers(TaskState previousState, TaskState currentState)
        {
            // Listeners run on thread-pool tasks chained one after another, so they see this task's
            // events in the order they happened.
            if (listeners != null && listeners.Count() > 0)
            {
                // A fresh dictionary per event. The contexts themselves are passed by reference,
                // not copied.
                Dictionary<String, Dictionary<String, Object>> dictionary = new Dictionary<string, Dictionary<string, object>>();
                dictionary.Add(TaskConstants.INPUT_CONTEXT, InputContext);
                dictionary.Add(TaskConstants.OUTPUT_CONTEXT, outputContext);
                dictionary.Add(TaskConstants.ERROR_CONTEXT, errorContext);

                TaskEvent taskEvent = new TaskEvent(this, previousState, currentState, dictionary);

                lock (notificationLock)
                {
                    foreach (ITaskListener eachListener in listeners)
                    {
                        // A default continuation runs whether or not the previous one faulted, so
                        // a listener that throws does not block later deliveries.
                        lastNotification = lastNotification.ContinueWith(previous => eachListener.taskEventReceived(taskEvent));
                    }
                }
            }
        }

        /// <summary>
        /// Under the notification lock, so a listener that unsubscribes while an event is being sent
        /// does not change the set during its enumeration.
        /// </summary>
        public void subscribeForTaskUpdates(ITaskListener listener)
        {
            lock (notificationLock) listeners.Add(listener);
        }

        public void unsubscribeForTaskUpdates(ITaskListener listener)
        {
            lock (notificationLock) listeners.Remove(listener);
        }

        public void addDependencyBetween(LordevelSyncTask task1, LordevelSyncTask task2)
        {
            if (canStartTask())
            {
                // Tasks not yet present are added here through addSubTask, with its checks and
                // exceptions, and they remain added even if a later check throws.
                int task1Index = addSubtaskIfNotPresent(task1);
                int task2Index = addSubtaskIfNotPresent(task2);

                // The same task on both sides would make a self-loop.
                if (task1Index == task2Index)
                {
                    throw new CyclicDependencyException(getName(), getID());
                }

                if (dependencyMatrix == null)
                {
                    dependencyMatrix = new DependencyMatrix(TaskConstants.MAX_NUMBER_OF_SUBTASKS);
                }
                // start() shrank the matrix to the subtask count; it grows back so that subtasks
                // added since fit.
                dependencyMatrix = TaskUtils.optimizeDependencyMatrixSize(dependencyMatrix, TaskConstants.MAX_NUMBER_OF_SUBTASKS);

                dependencyMatrix.addDependency(task1Index, task2Index);
                if (TaskUtils.isCyclic(dependencyMatrix))
                {
                    // The edge is rolled back before throwing, so a refused dependency leaves the
                    // matrix as it was.
                    dependencyMatrix.removeDependency(task1Index, task2Index);
                    throw new CyclicDependencyException(getName(), getID());
                }
            }
            else
            {
                throw new TaskAlreadyStartedException(getName(), getID());
            }
        }

        private int addSubtaskIfNotPresent(LordevelSyncTask subTask)
        {
            int index = subTasks.IndexOf(subTask);
            if (index < 0)
            {
                // Add appends, so the new task's index is the count before adding; with 3 subtasks
                // the new one gets index 3.
                index = subTasks.Count();
                addSubTask(subTask);
            }
            return index;
        }

        public void removeDependencyBetween(LordevelSyncTask task1, LordevelSyncTask task2)
        {
            if (canStartTask())
            {
                int task1Index = subTasks.IndexOf(task1);
                if (task1Index < 0)
                {
                    throw new InvalidDependencyException(getName(), getID());
                }

                int task2Index = subTasks.IndexOf(task2);
                if (task2Index < 0)
                {
                    throw new InvalidDependencyException(getName(), getID());
                }

                // Grown back to full size, as in addDependencyBetween, because start may have
                // shrunk it below the current indices.
                dependencyMatrix = TaskUtils.optimizeDependencyMatrixSize(dependencyMatrix, TaskConstants.MAX_NUMBER_OF_SUBTASKS);
                dependencyMatrix.removeDependency(task1Index, task2Index);
            }
            else
            {
                throw new TaskAlreadyStartedException(getName(), getID());
            }
        }

        public void removeAllDependencies()
        {
            if (canStartTask())
            {
                // Clears the edges only; the subtasks stay.
                dependencyMatrix.clearAllDependencies();
            }
            else
            {
                throw new TaskAlreadyStartedException(getName(), getID());
            }
        }

        /// <summary>
        /// Only Ended and Errored events are acted on; Started, Paused and context updates from
        /// subtasks are ignored.
        /// </summary>
        public virtual void taskEventReceived(TaskEvent tEvent)
        {
            lock (this.Lock)
            {
                if (tEvent.getCurrentTaskState() == TaskState.Ended)
                {
                    handleTaskEnded(tEvent.getEventSourceTask());
                }
                else if (tEvent.getCurrentTaskState() == TaskState.Errored)
                {
                    handleTaskError(tEvent.getEventSourceTask());
                }
            }
        }

        protected void handleTaskEnded(LordevelSyncTask task)
        {
            // Events from tasks that are not subtasks, such as this task's parent, are ignored.
            int endedTaskIndex = subTasks.IndexOf(task);
            if (endedTaskIndex >= 0)
            {
                setSubtaskFinished(endedTaskIndex);
                // Unsubscribing stops further events from this subtask for this run; startOffTask
                // subscribes again on the next start.
                task.unsubscribeForTaskUpdates(this);

                List<int> dependentTaskIndices = TaskUtils.getDependentNodeIndices(endedTaskIndex, dependencyMatrix);
                if (dependentTaskIndices.Count() > 0)
                {
                    handleAllDependentTasks(task, dependentTaskIndices);
                }
                else
                {
                    // Only subtasks with no dependents merge their outputs into this task's
                    // output, and completion is checked only on this branch.
                    mergeOutputToParentTaskOutput(task);
                    if (areAllSubtasksDone())
                    {
                        setState(TaskState.Ended);
                    }
                }
            }
        }

        /// <summary>
        /// Example: if A and B are both prerequisites of C, A ending leaves C waiting because B's
        /// bit is unset; B ending then starts C with the outputs of A and B.
        /// </summary>
        private void handleAllDependentTasks(LordevelSyncTask task, List<int> dependentTasks)
        {
            foreach (int index in dependentTasks)
            {
                List<int> preRequisiteNodes = TaskUtils.getPreRequisiteNodes(index, dependencyMatrix);
                if (canStartDependentTask(index, preRequisiteNodes))
                {
                    Dictionary<string, object> input = prepareInputForTaskIndex(index, preRequisiteNodes);
                    startOffTask(index, input);
                }
            }
        }

        /// <summary>
        /// Done when taskBitMap equals 2^n − 1, meaning bits 0 to n−1 are all set; 3 subtasks need
        /// 7 (binary 111). With no subtasks, 2^0 − 1 = 0 matches a fresh bitmap.
        /// </summary>
        public bool areAllSubtasksDone()
        {
            int noOfSubtasks = subTasks.Count();
            return (Math.Pow(2, noOfSubtasks) - 1) == taskBitMap;
        }

        private void setSubtaskFinished(int subTaskIndex)
        {
            taskBitMap = TaskUtils.setBit(taskBitMap, subTaskIndex);
        }

        private bool isSubTaskCompleted(int subTaskIndex)
        {
            return TaskUtils.isBitSet(taskBitMap, subTaskIndex);
        }

        /// <summary>
        /// An empty prerequisite list yields true.
        /// </summary>
        private bool canStartDependentTask(int indexOfDependentTask, List<int> preRequisiteTaskIndices)
        {
            bool result = true;
            foreach (int preRequisiteTaskIndex in preRequisiteTaskIndices)
            {
                if (!isSubTaskCompleted(preRequisiteTaskIndex))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a new dictionary from the prerequisites' outputs in the order of their indices;
        /// the parent's own InputContext is not included.
        /// </summary>
        private Dictionary<string, object> prepareInputForTaskIndex(int dependentTaskIndex, List<int> preRequisiteTaskIndices)
        {
            Dictionary<String, Object> dependentTaskInputContext = new Dictionary<string, object>();
            foreach (int preRequisiteTaskIndex in preRequisiteTaskIndices)
            {
                LordevelSyncTask preRequisiteTask = subTasks[preRequisiteTaskIndex];
                foreach (String anyKey in preRequisiteTask.outputContext.Keys)
                {
                    dependentTaskInputContext.AddOrUpdateDictionary(anyKey, preRequisiteTask.outputContext[anyKey]);
                }
            }

            return dependentTaskInputContext;
        }

        private void mergeOutputToParentTaskOutput(LordevelSyncTask childTask)
        {
            foreach (String anyKey in childTask.outputContext.Keys)
            {
                outputContext.AddOrUpdateDictionary(anyKey, childTask.outputContext[anyKey]);
            }
        }

        protected void handleTaskError(LordevelSyncTask task)
        {
            // Each child error is wrapped as a nested TaskException (code 2000) before this task
            // turns Errored. That in turn notifies this task's own listeners, so an error climbs
            // the hierarchy with one more wrapping per level. Running siblings are not stopped
            // here.
            linkChildErrorsToParentTaskErrors(task, this);
            setState(TaskState.Errored);
        }

        private void linkChildErrorsToParentTaskErrors(LordevelSyncTask childTask, LordevelSyncTask parentTask)
        {
            List<Exception> childTaskErrors = (List<Exception>)childTask.errorContext[TaskConstants.ERROR_CONTEXT];
            List<Exception> parentTaskErrors = (List<Exception>)parentTask.errorContext[TaskConstants.ERROR_CONTEXT];
            foreach (Exception anyError in childTaskErrors)
            {
                parentTaskErrors.Add(new TaskException(childTask.getName(), childTask.getID(), 
                    TaskErrorCodes.TASK_NESTED_ERROR_CODE, TaskErrorCodes.TASK_SUBTASK_ERROR_DOMAIN, anyError));
            }
            // Stores the same list back under its key; the additions above already changed it in
            // place.
            parentTask.errorContext.AddOrUpdateDictionary<string, object>(TaskConstants.ERROR_CONTEXT, parentTaskErrors);
        }

        /// <summary>
        /// Started, Paused, Errored and QUEUED block structural edits. start itself does not
        /// consult this check.
        /// </summary>
        private bool canStartTask() => (state == TaskState.NotStarted) || (state == TaskState.Ended) || (state == TaskState.Cancelled);

        protected void handleInvalidInput(TaskException exp)
        {
            // Wraps the validation exception once more, so the error list gets a code-1000
            // exception whose cause is the thrown InvalidTaskInputException.
            TaskException e = new TaskException(getName(), getID(), 
                TaskErrorCodes.TASK_INVALID_INPUT_ERROR_CODE, TaskErrorCodes.TASK_INVALID_INPUT_ERROR_DOMAIN, exp);
            raiseError(e);
        }

        protected void raiseError(Exception exp)
        {
            List<Exception> errorsList = (List<Exception>)errorContext[TaskConstants.ERROR_CONTEXT];
            errorsList.Add(exp);
            errorContext.AddOrUpdateDictionary<string, object>(TaskConstants.ERROR_CONTEXT, errorsList);
            // Turning Errored notifies listeners; a parent that started this task reacts by
            // copying these errors.
            setState(TaskState.Errored);
        }

        private void clearContextsAndBitVectors()
        {
            // Listeners that kept context dictionaries from earlier events see them emptied,
            // because events carry these same dictionary objects.
            outputContext.Clear();

            errorContext.Clear();
            // Restores the error list that the error-handling methods cast to List<Exception>.
            errorContext.AddOrUpdateDictionary(TaskConstants.ERROR_CONTEXT, new List<Exception>());

            taskBitMap = TaskUtils.resetAllBits(taskBitMap);
        }

        /// <summary>
        /// Runs asynchronously and returns at once. InvalidTaskInputException is reported as invalid
        /// input; any other exception from validation or execution is raised as this task's error.
        /// </summary>
        public void start()
        {
            // Runs on the default task scheduler. The order is: clear contexts, validate, size the
            // matrix to the subtask count, report Started, then execute. A validation failure
            // therefore goes to Errored without a Started event.
            new Task(() =>
            {
                try
                {
                    clearContextsAndBitVectors();

                    if (ValidateInputBlock == null)
                    {
                        validateInput();
                    }
                    else
                    {
                        ValidateInputBlock(this);
                    }

                    correctTheNumberOfSubtasks();
                    // Shrinks the matrix to the current subtask count; addDependencyBetween and
                    // removeDependencyBetween grow it back.
                    optimizeDependencyMatrixSize();

                    setState(TaskState.Started);

                    if (ExecuteBlock == null)
                    {
                        execute();
                    }
                    else 
                    {
                        ExecuteBlock(this, outputContext, errorContext);
                    }
                }
                catch (InvalidTaskInputException exp)
                {
                    handleInvalidInput(exp);
                }
                catch (Exception exp)
                {
                    raiseError(exp);
                }
            }).Start();
        }

        private void correctTheNumberOfSubtasks()
        {
            this.numberOfSubTasks = subTasks.Count();
        }

        private void optimizeDependencyMatrixSize()
        {
            this.dependencyMatrix = TaskUtils.optimizeDependencyMatrixSize(this.dependencyMatrix, subTasks.Count());
        }

        /// <summary>
        /// pause, resume and stop only change the state and notify listeners; subtasks that are
        /// running are not touched.
        /// </summary>
        public virtual void pause() => setState(TaskState.Paused);

        public virtual void resume() => setState(TaskState.Started);

        public virtual void stop() => setState(TaskState.Ended);

        /// <summary>
        /// The default work starts the initial subtasks; an override or an ExecuteBlock replaces
        /// the whole subtask run.
        /// </summary>
        public virtual void execute() => startOffInitialTasks();

        public virtual void validateInput() {}

        private void startOffInitialTasks()
        {
            List<int> initialTaskIndices = new List<int>();

            if (dependencyMatrix != null)
            {
                initialTaskIndices = TaskUtils.getInitialNodes(dependencyMatrix);
            }

            if (initialTaskIndices.Count() > 0)
            {
                // The parent's input is copied into each initial task's own input, which
                // startOffTasks keeps.
                sendInputsToInitialTasks(initialTaskIndices);
                startOffTasks(initialTaskIndices);
            }
            else
            {
                // With no initial subtask, the task ends at once.
                setState(TaskState.Ended);
            }
        }

        private void sendInputsToInitialTasks(List<int> initialTaskIndices)
        {
            foreach (int anyIndex in initialTaskIndices)
            {
                LordevelSyncTask initialTask = subTasks[anyIndex];
                for (int count = 0; count < this.InputContext.Count; count++)
                {
                    // Copies each parent entry into the subtask's existing input, keeping any
                    // other entries it already had.
                    initialTask.InputContext.AddOrUpdateDictionary(this.InputContext.ElementAt(count).Key, this.InputContext.ElementAt(count).Value);
                }
            }
        }

        private void startOffTasks(List<int> initialTaskIndices)
        {
            foreach (int index in initialTaskIndices)
            {
                // Passes the subtask's own InputContext, so for initial subtasks the later
                // assignment keeps the same dictionary; dependents instead receive a newly built
                // one.
                startOffTask(index, subTasks[index].InputContext);
            }
        }

        private void startOffTask(int index, Dictionary<string, object> input)
        {
            LordevelSyncTask initialTask = subTasks[index];
            if (initialTask != null)
            {
                // Subscribing before start matters because start returns at once and the subtask
                // could end before a later subscription.
                initialTask.subscribeForTaskUpdates(this);
                initialTask.InputContext = input;
                initialTask.start();
            }
        }
    }
}
