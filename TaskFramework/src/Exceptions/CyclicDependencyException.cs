using System;
using TaskFramework.Constants;

namespace TaskFramework.Exceptions
{
	/// <summary>
	/// Thrown when a dependency would make a subtask depend on itself, directly or through others.
	/// </summary>
	public class CyclicDependencyException : TaskException
	{
        public CyclicDependencyException(String taskName, String taskID)
            : base(taskName, taskID, TaskErrorCodes.TASK_SUBTASK_CYCLIC_DEPENDENCY_ERROR_CODE, TaskErrorCodes.SUBTASK_CYCLIC_DEPENDENCY_ERROR_DOMAIN)
        {
        }
	}
}
