/*
 * Receives task events; LordevelSyncTask implements this to follow its subtasks.
 */
namespace TaskFramework.Core
{
	public interface ITaskListener
	{
        void taskEventReceived(TaskEvent taskEvent);
    }
}
