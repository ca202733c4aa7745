/*
 * Starts the polling master's run loop on a background task and registers the script callbacks
 * that the request code uses. BinaryThreadInit and init share one task field. A new task starts
 * when none exists or the last one ran to completion; otherwise the running loop is only woken
 * through notifyNoJobsObject. A task that faulted or was cancelled also takes that last branch and
 * is not restarted there. RestartThread resets the master's thread state and starts a new task
 * with no status check.
 */
using BinaryDataManager.Misc;
using System.Threading.Tasks;
using Framework;
using Windows.Data.Json;
using Windows.Storage;
using System.Runtime.Serialization.Json;


namespace BinaryDataManager.BinaryUtil
{
    public class DownloadUtil
    {
		static PollingMaster pMaster = null;
		static Task currentTask = null;
		/// <summary>
		/// The four handlers are stored before the task check, so a second call replaces them even
		/// when the existing loop keeps running.
		/// </summary>
		public static void BinaryThreadInit(IJSFunction prepareJobs, IJSFunction getPreparedJobs,
		IJSFunction succCallback, IJSFunction errCallback)
		{
            RegisteredCallbackUtility.setPrepareJobsCallbackHandler(prepareJobs);
            RegisteredCallbackUtility.setGetJobsCallBackHandler(getPreparedJobs);
            RegisteredCallbackUtility.setUniversalSucessCallbackHandler(succCallback);
            RegisteredCallbackUtility.setUniversalErrorCallbackHandler(errCallback);

            pMaster = PollingUtility.getInstance().getPollingMaster();
            if(currentTask ==null)
            {
                BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.binaryThreadInit] Polling Master thread started");
                currentTask = new Task(() => { pMaster.run(); });
                currentTask.Start();
            }else if(currentTask.Status == TaskStatus.RanToCompletion)
            {
                BinaryLogger.getSharedInstance.logDebug("BINARY");
                currentTask = new Task(() => { pMaster.run(); });
                currentTask.Start();
            }
            else
            {
                BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.binaryThreadInit] pollingMaster already initiated but notified the thread if thread is sleep/wait state");
                PollingUtility.getInstance().notifyNoJobsObject();
            }

        }





        /// <summary>
        /// This uses the same start-or-wake logic but registers nothing, so the handlers stay as an
        /// earlier BinaryThreadInit left them.
        /// </summary>
        public static void init()
        {
            pMaster = PollingUtility.getInstance().getPollingMaster();
            
            if (currentTask == null)
            {
                BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.binaryThreadInit] Polling Master thread started");
                currentTask = new Task(() => { pMaster.run(); });
                currentTask.Start();
            }
            else if (currentTask.Status == TaskStatus.RanToCompletion)
            {
                BinaryLogger.getSharedInstance.logDebug("BINARY");
                currentTask = new Task(() => { pMaster.run(); });
                currentTask.Start();
            }
            else
            {
                BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.binaryThreadInit] pollingMaster already initiated but notified the thread if thread is sleep/wait state");
                PollingUtility.getInstance().notifyNoJobsObject();
            }

           
        }

        /// <summary>
        /// This uses pMaster as set by an earlier init or BinaryThreadInit and starts a task
        /// whatever the old one's status.
        /// </summary>
        public static void RestartThread()
        {
            BinaryLogger.getSharedInstance.logDebug("BINARY thread got terminated and starting the thread again");
            pMaster.resetThreadState();
            currentTask = new Task(() => { pMaster.run(); });
            currentTask.Start();
        }

       private RegisteredCallbackUtility callback = RegisteredCallbackUtility.callBackUtility_;
    }
}
