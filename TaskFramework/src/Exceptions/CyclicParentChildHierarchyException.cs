using System;
using TaskFramework.Constants;

namespace TaskFramework.Exceptions
{
	/// <summary>
	/// Thrown when a task would become a subtask of itself or of one of its own subtasks.
	/// </summary>
	public class CyclicParentChildHierarchyException : TaskException
	{
        public CyclicParentChildHierarchyException(String taskName, String taskID)
            : base(taskName, taskID, TaskErrorCodes.TASK_SUBTASK_CYCLIC_PARENT_CHILD_ERROR_CODE, TaskErrorCodes.SUBTASK_CYCLIC_PARENT_CHILD_ERROR_DOMAIN)
        {
        }
	}
}
