/*
 * Raised when adding subtasks would exceed MAX_NUMBER_OF_SUBTASKS. It carries code 3001 and a
 * message holding the limit as it stood when TaskErrorCodes was initialized.
 */
using System;
using TaskFramework.Constants;

namespace TaskFramework.Exceptions
{
	public class TooManySubTasksException : TaskException
	{
        public TooManySubTasksException(String taskName, String taskID)
            : base(taskName, taskID, TaskErrorCodes.TASK_SUBTASK_MAX_TASKS_REACHED_ERROR_CODE, TaskErrorCodes.TOO_MANY_SUBTASKS_ERROR_DOMAIN)
        {
        }

        public TooManySubTasksException(String taskName, String taskID, Exception cause)
            : base(taskName, taskID, TaskErrorCodes.TASK_SUBTASK_MAX_TASKS_REACHED_ERROR_CODE, TaskErrorCodes.TOO_MANY_SUBTASKS_ERROR_DOMAIN, cause)
        {
        }
        private static readonly long serialVersionUID = 1349342754848556086L;
	}
}
