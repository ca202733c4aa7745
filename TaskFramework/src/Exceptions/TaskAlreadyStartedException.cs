/*
 * Raised by structural edits when canStartTask is false, that is in Started, Paused, Errored or
 * QUEUED, with code 3000; one constructor also carries an inner cause.
 */
using System;
using TaskFramework.Constants;

namespace TaskFramework.Exceptions
{
	public class TaskAlreadyStartedException : TaskException
	{
        public TaskAlreadyStartedException(String taskName, String taskID) : base(taskName, taskID, TaskErrorCodes.TASK_TASK_ALREADY_STARTED_ERROR_CODE, TaskErrorCodes.TASK_ALREADY_IN_PROGRESS_ERROR_DOMAIN) {}

        public TaskAlreadyStartedException(String taskName, String taskID, Exception cause)
            : base(taskName, taskID, TaskErrorCodes.TASK_TASK_ALREADY_STARTED_ERROR_CODE, TaskErrorCodes.TASK_ALREADY_IN_PROGRESS_ERROR_DOMAIN, cause)
        {
                
        }

		private static readonly long serialVersionUID = -6242144836075466392L;
	}
}
