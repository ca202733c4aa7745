/*
 * Raised when a task that already has a parent is added as a subtask, carrying code 3004 and the
 * multiple-parents message. The two constructors differ only in whether an inner cause is passed
 * on.
 */
using System;
using TaskFramework.Core;
using TaskFramework.Constants;

namespace TaskFramework.Exceptions
{
	public class InvalidSubtaskException : TaskException
	{
        public InvalidSubtaskException(String taskName, String taskID)
            : base(taskName, taskID, TaskErrorCodes.TASK_SUBTASK_MULTIPLE_PARENTS_ERROR_CODE, TaskErrorCodes.SUBTASK_MULTIPLE_PARENTS_ERROR_DOMAIN)
        {
        }

        public InvalidSubtaskException(String taskName, String taskID, Exception cause)
            : base(taskName, taskID, TaskErrorCodes.TASK_SUBTASK_MULTIPLE_PARENTS_ERROR_CODE, TaskErrorCodes.SUBTASK_MULTIPLE_PARENTS_ERROR_DOMAIN, cause)
        {
        }

        private static readonly long serialVersionUID = -2525394403916790057L;
	}
}
