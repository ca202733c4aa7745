using System;
using BinaryDataManager.Misc;

namespace BinaryDataManager.BinaryUtil
{
    /// <summary>
    /// Singleton holding the two wait/notify gates (getJobs and noJobs) the polling loop blocks on,
    /// plus the PollingMaster instance.
    /// </summary>
    public class PollingUtility
    {
        protected PollingMaster pollingMaster = new PollingMaster();

        /// <summary>
        /// Each gate pairs a flag with a monitor so a notify that arrives before the wait is not
        /// lost: the flag makes the next wait return at once.
        /// </summary>
        private static bool wasNotifiedForNoJobs;
        private static object noJobs;

        private static bool wasNotifiedForGetJobs;
        private static object getJobs;

        private static PollingUtility puInstance_;
        private static readonly object instanceLock = new object();

        /* This is private constructor so that no object can
       create a new instance */
        private PollingUtility()
        {
            noJobs = new object();
            getJobs = new object();
        }

        /*This static method controls the access of singleton class and returns
        the master copy of it */
        public static PollingUtility getInstance()
        {
            // Locked, so two first callers on different threads get the same instance and the same
            // lock objects.
            lock (instanceLock)
            {
                if (puInstance_ == null)
                {
                    //if there is no instance available, create new one 
                    puInstance_ = new PollingUtility();
                }
                return puInstance_;
            }
        }

        //notification method for getNextJob being process to become complete 
        public static void notifyToProcessJobs()
        {
            BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.PollingUtility.notifyToProcessJobs] \tGot notified and invoking polling thread after inserting id in blob table");
            // A stopped loop would never consume the pulse, so the thread is restarted instead of
            // notifying, as notifyToPrepareJobs does.
            if (getInstance().getPollingMaster() == null || !getInstance().getPollingMaster().getThreadState())
            {
                /*If the current polling thread got suspended due to early termination in JS side then restart the thread again */
                BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.PollingUtility.notifyToProcessJobs] Current thread got suspended and restarting the thread");
                DownloadUtil.RestartThread();
                return;
            }
            getInstance().notifyGetJobs();
        }

        //notification method for prepareJobs being process to become complete 
        public static void notifyToPrepareJobs()
        {
            BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.PollingUtility.notifyToPrepareJobs] \tGot notified and invoking polling thread after inserting id in blob table");
            // A stopped loop would never consume the pulse, so the thread is restarted instead of
            // notifying.
            if (!getInstance().getPollingMaster().getThreadState())
            {
                /*If the current polling thread got suspended due to early termination in JS side then restart the thread again */
                BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.PollingUtility.notifyToPrepareJobs] Current thread got suspended and restarting the thread");
                DownloadUtil.RestartThread();
                return;
            }
            getInstance().notifyNoJobsObject();
        }

        public PollingMaster getPollingMaster()
        {
            return pollingMaster;
        }

        /* Invoke Thread.wait based on wasNotifiedForNoJobs */
        public void waitOnNoJobs()
        {
            // The flag is read and cleared under the same lock the notifier takes, so a notify is
            // either seen as a set flag or wakes the Wait, never missed.
            lock (noJobs)
            {
                // A single if rather than a loop: any wake-up, including a spurious one, is taken
                // as the notification.
                if (!wasNotifiedForNoJobs)
                {
                    System.Threading.Monitor.Wait(noJobs);
                }

                //set back to false
                wasNotifiedForNoJobs = false;
            }
        }

        public void notifyNoJobsObject()
        {
            lock (noJobs)
            {
                wasNotifiedForNoJobs = true;
                // Pulse wakes at most one waiter; with nobody waiting, the flag set above carries
                // the signal.
                System.Threading.Monitor.Pulse(noJobs);
            }
        }

        public void waitOnGetJobs()
        {
            lock (getJobs)
            {
                if (!wasNotifiedForGetJobs)
                {
                    try
                    {
                        System.Threading.Monitor.Wait(getJobs);
                    }
                    catch (System.Exception e)
                    {
                        BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.PollingUtility.notifyOnDemandPollingThread] Exception occured while keeping thread in wait state" + e.Message);
                    }
                }
                // Cleared even when Wait threw, so the loop then proceeds to call getJobs as if
                // notified.
                wasNotifiedForGetJobs = false;
            }
        }
        public void notifyGetJobs()
        {
            lock (getJobs)
            {
                // Same flag-then-pulse pattern as notifyNoJobsObject, for the getJobs gate.
                wasNotifiedForGetJobs = true;
                System.Threading.Monitor.Pulse(getJobs);
            }
        }
    }
}
