/*
 * Sends one job through the shared HTTP client by applying the job's network timeout and then
 * building and sending the POST, returning only after the callback has run.
 */
using BinaryDataManager.Misc;
using BinaryUtil;

namespace BinaryDataManager.BinaryUtil
{
    class JobManager
    {
        internal static void processJob(Job onDemandJob)
        {
            BinaryLogger.getSharedInstance.logTrace("BINARY [lordevel.sync.pollingThread.JobManager]  processing Job : Blob id :" + onDemandJob.getBlobid());
            BinaryAsyncHttpClient asyncHttp = BinaryAsyncHttpClient.getInstance();
            // Overriding with Job object
            asyncHttp.SetNetworkTimeout(onDemandJob.getNetworkTimeout());
            asyncHttp.CreatePostRequest(onDemandJob);

        }
    }
}
