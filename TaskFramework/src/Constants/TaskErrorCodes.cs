/*
 * Holds the numeric codes and message texts that the exception classes pass to TaskException.
 * Codes 1000 and 2000 mark invalid input and a wrapped subtask error. Codes 3000 to 3005 mark
 * structural edits refused because the task is running, full, cyclic, already owned by a parent,
 * or not a subtask. For some codes the "domain" field holds a short category and for others a full
 * message.
 */
using System;

namespace TaskFramework.Constants
{
	public class TaskErrorCodes
	{
		public static int TASK_INVALID_INPUT_ERROR_CODE = 1000;
        /// <summary>
        /// LordevelSyncTask wraps each child error in a TaskException with this code when copying
        /// it to the parent.
        /// </summary>
        public static int TASK_NESTED_ERROR_CODE = 2000;
        public static int TASK_TASK_ALREADY_STARTED_ERROR_CODE = 3000;
        public static int TASK_SUBTASK_MAX_TASKS_REACHED_ERROR_CODE = 3001;
        public static int TASK_SUBTASK_CYCLIC_DEPENDENCY_ERROR_CODE = 3002;
        public static int TASK_SUBTASK_CYCLIC_PARENT_CHILD_ERROR_CODE = 3003;
        public static int TASK_SUBTASK_MULTIPLE_PARENTS_ERROR_CODE = 3004;
        public static int TASK_SUBTASK_INVALID_DEPENDENCY_ERROR_CODE = 3005;
        
        public static String TASK_INVALID_INPUT_ERROR_DOMAIN = "InvalidInput";
        public static String TASK_SUBTASK_ERROR_DOMAIN = "Subtask";
        /// <summary>
        /// Built once when the class is initialized, so a later change to MAX_NUMBER_OF_SUBTASKS
        /// leaves this text unchanged.
        /// </summary>
        public static String TOO_MANY_SUBTASKS_ERROR_DOMAIN = "Maximum number of permitted subtasks is "+TaskConstants.MAX_NUMBER_OF_SUBTASKS;
        public static String TASK_ALREADY_IN_PROGRESS_ERROR_DOMAIN = "Task has already started - hence operation not allowed";
        public static String SUBTASK_CYCLIC_DEPENDENCY_ERROR_DOMAIN = "Cyclic dependency detected - hence operation not allowed";
        public static String SUBTASK_CYCLIC_PARENT_CHILD_ERROR_DOMAIN = "Cyclic parent-child hierarchy detected - hence operation not allowed";
        public static String SUBTASK_MULTIPLE_PARENTS_ERROR_DOMAIN = "A task cannot be a subTask of multiple tasks - hence operation not allowed";
        public static String SUBTASK_INVALID_DEPENDENCY_ERROR_DOMAIN = "The specified task is not a subTask of the specified parent task - hence dependency is invalid";

        public TaskErrorCodes()
		{
		}
	}
}
