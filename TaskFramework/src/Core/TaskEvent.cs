/*
 * Carries one state notification from a task: its source, its previous and current state, and a
 * map from the three TaskConstants keys to the input, output and error dictionaries.
 * LordevelSyncTask builds one per notification and hands it to each listener on a chained
 * thread-pool continuation. The dictionaries are the task's live ones, so a listener reading them
 * later may see values changed since the event. The context getters index the map by those keys,
 * so a map built without them makes them throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using TaskFramework.Constants;

namespace TaskFramework.Core
{
	public class TaskEvent
	{
        private Object eventSource;
        private TaskState previousTaskState;
        private TaskState currentTaskState;
        private Dictionary<String, Dictionary<String, Object>> context;

        /// <summary>
        /// Previous and current state can be equal; taskContextUpdated sends such events to signal
        /// a context change.
        /// </summary>
        public TaskEvent(Object eventSource, TaskState previousTaskState, TaskState currentTaskState, Dictionary<String, Dictionary<String, Object>> context)
		{
			if (eventSource == null) {
				throw new System.ArgumentException("null source");
			}
            this.eventSource = eventSource;
            setPreviousTaskState(previousTaskState);
            setCurrentTaskState(currentTaskState);
            setContext(context);


		}

        /// <summary>
        /// Returns null when the source is not a LordevelSyncTask.
        /// </summary>
        public LordevelSyncTask getEventSourceTask()
        {
            // Listeners use this to find which subtask sent the event, so a non-task source yields
            // null instead of an exception.
            if (!(eventSource is LordevelSyncTask))
            {
                return null;
            }
            else
            {
                return (LordevelSyncTask)eventSource;
            }
        }

        public TaskState getPreviousTaskState()
        {
            return previousTaskState;
        }

        private void setPreviousTaskState(TaskState previousTaskState)
        {
            this.previousTaskState = previousTaskState;
        }

        public TaskState getCurrentTaskState()
        {
            return currentTaskState;
        }

        private void setCurrentTaskState(TaskState taskState)
        {
            this.currentTaskState = taskState;
        }

        private void setContext(Dictionary<String, Dictionary<String, Object>> context)
        {
            this.context = context;
        }

        public Dictionary<String, Object> getInputContext()
        {
            return context[TaskConstants.INPUT_CONTEXT];
        }

        public Dictionary<String, Object> getOutputContext()
        {
            return context[TaskConstants.OUTPUT_CONTEXT];
        }

        public Dictionary<String, Object> getErrorContext()
        {
            return context[TaskConstants.ERROR_CONTEXT];
        }

        private static readonly long serialVersionUID = 1297354373782065205L;
    }
}
