/*
 * Validation failure with code 1000; start catches it and records it wrapped inside another
 * code-1000 TaskException.
 */
using System;
using TaskFramework.Constants;
namespace TaskFramework.Exceptions
{
	public class InvalidTaskInputException : TaskException
	{
        public InvalidTaskInputException(String taskName, String taskID, Exception cause)
            : base(taskName, taskID, TaskErrorCodes.TASK_INVALID_INPUT_ERROR_CODE, TaskErrorCodes.TASK_INVALID_INPUT_ERROR_DOMAIN, cause)
        {
        }

        private static readonly long serialVersionUID = 4232701649536134401L;
	}
}
