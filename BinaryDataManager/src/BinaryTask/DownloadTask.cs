/*
 * Pairs a network task with a persister task and turns their combined outcome into this task's own
 * state. The constructor creates and registers both subtasks, and execute subscribes the persister
 * to the network task's events before the base run. Pause and stop go only to the network task,
 * whose resulting state reaches the persister as an end marker. When the persister reports ENDED,
 * the network task's current state decides whether this task pauses, is requeued, stops, errors or
 * ends. A persister error goes straight to error handling.
 */
using BinaryDataManager.Constants;
using BinaryDataManager.Exception;
using BinaryDataManager.Misc;
using System;
using System.Collections.Generic;
using TaskFramework.Constants;
using TaskFramework.Core;
using TaskFramework.Exceptions;

namespace BinaryDataManager.BinaryTask
{
    internal class DownloadTask : LordevelSyncTask
    {

        private NetworkTask networkTask;
        private DataPersistentTask dpTask;
        private String networkTaskName;
        private String dpTaskName;
        /// <summary>
        /// Serialises taskEventReceived so events from the subtasks are handled one at a time.
        /// </summary>
        private Object eventLock = new Object();

        #region Instantiation
        public DownloadTask(String name) : base(name)
        {

            // Subtask names derive from this task's name: "d1" gives "d1_networkTask" and
            // "d1_dataPersistentTask". Events are later matched by the persister's name.
            networkTaskName = string.Format("{0}_{1}", name, "networkTask");
            dpTaskName = string.Format("{0}_{1}", name, "dataPersistentTask");
            networkTask = new NetworkTask(networkTaskName);
            dpTask = new DataPersistentTask(dpTaskName);

            try
            {
                
                addSubTask(dpTask);
                addSubTask(networkTask);
                BinaryLogger.getSharedInstance.logTrace("[DownloadTask] -> Added networkTask and dataPersistentTasks to the DownloadTask");

            }
            catch (System.Exception e)
            {
                // The four subtask-registration exceptions become a BinaryDataException with no
                // blob id; any other exception is rethrown from the constructor.
                if (e is TaskAlreadyStartedException || e is TooManySubTasksException || e is CyclicParentChildHierarchyException || e is InvalidSubtaskException)
                {
                    BinaryDataException be = new BinaryDataException(BinaryErrorConstants.CODE_TASK_ALREADY_STARTED_EXCEPTION, BinaryErrorConstants.MSG_TASK_ALREADY_STARTED_EXCEPTION, e, null);
                    raiseError(be);
                }
                else
                throw e;
            }
        }
        public Dictionary<String, Object> getInputContext()
        {
            return InputContext;
        }
        public override void execute()
        {
            // The subscription comes before base.execute, so the persister is listening before
            // control passes to the base run.
            setUpListeners();
            BinaryLogger.getSharedInstance.logTrace("[DownloadTask execute] - Firing off the Download task.. ");
            base.execute();
        }
        public override void pause()
        {
            BinaryLogger.getSharedInstance.logTrace("[DownloadTask pause] - Pausing the Download task.. ");
            // Only the network task is paused. The persister follows through the PAUSED event,
            // drains its queue and ends, after which this task becomes PAUSED.
            networkTask.pause();
        }
        public override void stop()
        {
            BinaryLogger.getSharedInstance.logTrace("[DownloadTask stop] - Stopping the Download task.. ");
            // If the network task then reports ABORTED, the persister ends on its marker and this
            // task becomes STOPPED.
            networkTask.stop();
        }
        private void setUpListeners()
        {
            BinaryLogger.getSharedInstance.logTrace("[DownloadTask setUpListeners] -> Registering DataPersistentTask as listener to NetworkTask..");
            networkTask.subscribeForTaskUpdates(dpTask);
        }
        #endregion Instantiation

        #region Event Handling
        public override void taskEventReceived(TaskEvent taskEvent)
        {
            lock (eventLock)
            {
                if (taskEvent == null) return;
                LordevelSyncTask eventSourceTask = taskEvent.getEventSourceTask();
                // Only persister events are acted on, matched by name ignoring case; events from
                // any other source are ignored.
                if (eventSourceTask.getName().Equals(dpTaskName, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (taskEvent.getCurrentTaskState() == TaskState.ERRORED)
                    {
                        BinaryLogger.getSharedInstance.logWarning("[DownloadTask taskEventReceived] DataPersistentTask got errored " + eventSourceTask);
                        BinaryLogger.getSharedInstance.logDebug("[DownloadTask taskEventReceived] Error context is " +errorContext);
                        handleTaskError(eventSourceTask);
                    }
                    else if (taskEvent.getCurrentTaskState() == TaskState.ENDED)
                    {
                        // Takes the persister's output context as its own, so the path, blob id
                        // and byte counts set by endTask become this task's output.
                        outputContext = taskEvent.getOutputContext();
                        BinaryLogger.getSharedInstance.logInfo("[DownloadTask taskEventReceived] DataPersistentTask got ended " + eventSourceTask);
                        BinaryLogger.getSharedInstance.logDebug("[DownloadTask taskEventReceived] Received " + networkTask.getState + " state for networktask !!");
                        handleDownloadTaskEndedEvent(taskEvent);
                    }
                }
            }

        }
        private void handleDownloadTaskEndedEvent(TaskEvent taskEvent)
        {
            LordevelSyncTask eventSourceTask = taskEvent.getEventSourceTask();
            // The persister ends in every case. The network task's state tells whether the
            // download paused, was requeued, was stopped, failed or finished.
            switch (networkTask.getState)
            {
                // A network state not listed here, such as RUNNING, leaves this task's state
                // unchanged.
                case TaskState.PAUSED:
                    setState(TaskState.PAUSED);
                    break;
                case TaskState.QUEUED:
                    setState(TaskState.QUEUED);
                    break;
                case TaskState.ABORTED:
                    setState(TaskState.STOPPED);
                    break;
                case TaskState.ERRORED:
                    BinaryLogger.getSharedInstance.logWarning("[DownloadTask taskEventReceived] Error context is " + taskEvent.getErrorContext());
                    handleTaskError(eventSourceTask);
                    break;
                case TaskState.ENDED:
                    BinaryLogger.getSharedInstance.logInfo("[DownloadTask taskEventRecevied] Download Task completed.." + taskEvent.getOutputContext());
                    setState(TaskState.ENDED);
                    break;

            }
        }
        public void scheduleTaskToStart()
        {
            // Puts the task back to INITIALIZED; nothing in this method starts it.
            setState(TaskState.INITIALIZED);
        }
        #endregion Event Handling

    }
}
