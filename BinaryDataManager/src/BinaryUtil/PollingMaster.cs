using System;
using Framework;
using BinaryDataManager.Misc;
using System.Threading.Tasks;


namespace BinaryDataManager.BinaryUtil
{
    /// <summary>
    /// Background loop that drives download jobs: it asks the prepare-jobs callback to queue work,
    /// blocks until notified, fetches jobs, and hands non-empty ones to the job listener.
    /// </summary>
    public class PollingMaster
    {
        /// <summary>
        /// Volatile so that terminate() called from another thread is seen by the loop on its next
        /// check; the flag is read only between iterations, so a thread blocked in a wait keeps
        /// waiting until it is pulsed.
        /// </summary>
        private volatile bool running = true;

        public Task poll;

        public void run()
        {
            /*Loop until the kill switch is flipped */
            while (running)
            {
                try
                {
                    IJSFunction prepareJobs = RegisteredCallbackUtility.getPrepareJobsCallbackHandler();
                    // One-element argument array shared by both callback calls in this iteration.
                    object[] propsModifiable = new object[1];

                    // With no prepare-jobs callback registered, the loop skips straight to waiting
                    // for a getJobs notification.
                    if (prepareJobs != null)
                    {
                        prepareJobs.doExecuteClosure(propsModifiable, false);
                    }

                    BinaryLogger.getSharedInstance.logTrace("BINARY prepareJobs called and in await state");

                    /* wait until notifyGetJobs is called */
                    PollingUtility.getInstance().waitOnGetJobs();
                    BinaryLogger.getSharedInstance.logTrace("BINARY getJobs notified");
                    /* when notified, ask the JS getJobs handler for the next jobs */

                    object[] nextJob = RegisteredCallbackUtility.getGetJobsCallBackHandler().doExecuteClosure(propsModifiable, false);

                    BinaryLogger.getSharedInstance.logTrace("BINARY [lordevel.sync.PollingUtility.pollingMaster] Jobs from native js");
                    if (nextJob != null)
                    {
                        // A nil or null first result is treated as an empty table so the length
                        // check below sends it to the no-jobs wait instead of dereferencing null.
                        LuaTable nextJobIdTable = nextJob[0] is LuaNil || nextJob[0] == null ? new LuaTable() : nextJob[0] as LuaTable;

                        // Jobs are handed on only when the first result table has at least one
                        // entry; otherwise the loop parks until notifyToPrepareJobs pulses it.
                        if (nextJobIdTable.getLength() > 0)
                        {
                            // If there are jobs , process it 
                            JobListener.listener(nextJob);
                            BinaryLogger.getSharedInstance.logInfo("BINARY Jobs recieved are empty so ignoring the jobs and in wait state");
                        }
                        else
                        {
                            /* If jobs are not there , wait on waitOnNoJobs */
                            PollingUtility.getInstance().waitOnNoJobs();
                        }
                    }
                    else
                    {
                        BinaryLogger.getSharedInstance.logDebug("BINARY Jobs recieved are empty so ignoring the jobs and in wait state");
                        PollingUtility.getInstance().waitOnNoJobs();
                    }
                }
                catch (AggregateException e)
                {
                    BinaryLogger.getSharedInstance.logError("BINARY [lordevel.sync.PollingUtility.pollingMaster] Exception occured while keeping thread in wait state" + e.Message);
                    // An AggregateException stops the loop for good; any other exception is logged
                    // and the loop goes round again.
                    running = false;
                }
                catch (System.Exception e)
                {
                    BinaryLogger.getSharedInstance.logError("BINARY Exception while calling JS getNext job " + e.ToString());
                }
            }
        }

        /*Call this function to terminate the thread */
        public void terminate()
        {
            running = false;
        }

        /// <summary>
        /// Reports the running flag; PollingUtility.notifyToPrepareJobs reads it to decide whether
        /// to restart instead of pulse.
        /// </summary>
        public bool getThreadState()
        {
            return running;
        }

        public void resetThreadState()
        {
            running = true;
        }

    }
}
