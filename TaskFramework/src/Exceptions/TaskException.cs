/*
 * Base of the task exceptions here: it adds the failing task's name and ID to the code, domain and
 * optional cause that BaseException takes. LordevelSyncTask also creates it directly, with code
 * 2000 for nested subtask errors and 1000 for invalid input.
 */
using System;

namespace TaskFramework.Exceptions
{
	public class TaskException : BaseException
	{
        private String taskName;
        private String taskID;

        public TaskException(String taskName, String taskID, int errorCode, String errorDomain)
            : base(errorCode, errorDomain)
        {
            this.taskName = taskName;
            this.taskID = taskID;
        }

        public TaskException(String taskName, String taskID, int errorCode, String errorDomain, Exception cause)
            : base(errorCode, errorDomain, cause)
        {
            this.taskName = taskName;
            this.taskID = taskID;
        }

        /// <summary>
        /// A read-only property despite its getter-style name.
        /// </summary>
        public String getTaskName => taskName;

        public String getTaskID => taskID;

        private static readonly long serialVersionUID = 8455101395489651278L;
	}
}
