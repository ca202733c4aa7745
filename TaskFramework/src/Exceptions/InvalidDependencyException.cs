using System;
using TaskFramework.Constants;

namespace TaskFramework.Exceptions
{
	/// <summary>
	/// Thrown when a dependency names a task that is not a subtask of the parent.
	/// </summary>
	public class InvalidDependencyException : TaskException
	{
        public InvalidDependencyException(String taskName, String taskID)
            : base(taskName, taskID, TaskErrorCodes.TASK_SUBTASK_INVALID_DEPENDENCY_ERROR_CODE, TaskErrorCodes.SUBTASK_INVALID_DEPENDENCY_ERROR_DOMAIN)
        {
        }
	}
}
