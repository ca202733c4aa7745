/*
 * Turns the job tables the script layer hands over into Job objects and runs them one by one.
 * listener treats its first argument as a table of job tables and converts each one through
 * createJobFromMap. Tables that come back null are skipped, and the rest go to
 * JobManager.processJob. Each job is sent and its callback run before the next job starts, so the
 * listener returns only after the whole batch.
 */
using System.Collections.Generic;
using BinaryDataManager.Misc;
using BinaryUtil;

using Framework;


namespace BinaryDataManager.BinaryUtil
{
    class JobListener
    {
        /// <summary>
        /// At least one argument is expected, with the job table first; a first argument that is
        /// not a table fails the cast and is not caught here.
        /// </summary>
        static public void listener(object[] jsRawJobs)
        {
            BinaryLogger.getSharedInstance.logTrace("BINARY [lordevel.sync.pollingThread.listner] jsRawJobs called "+jsRawJobs.Length);
            LuaTable jobs = (LuaTable)jsRawJobs[0];

            // A null table is logged without a size and skipped by the check below.
            BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.listner] called actual array job size" + jobs?.getLength());

            if (jobs != null && jobs.getLength() > 0)
            {
                // Elements are indexed from 0 to length-1. A null element passes the cast and
                // becomes a skipped null job, while an element that is not a table throws and
                // stops the remaining jobs.
                for (int i = 0; i < jobs.getLength(); i++)
                {
                    Job job = createJobFromMap((LuaTable)jobs[i]);
                    if (job == null)
                    {
                        BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.listner] Invalid job recieved from JS layer, ignoring the job");
                        continue;
                    }
                    JobManager.processJob(job);
                    BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.listner] Processed the job and waking up the thread");
                }
            }
            
        }

        /// <summary>
        /// A job table that cannot be read, such as one without a request state, URL, blob id or
        /// blob name, or with a null header value, gives null, which the listener skips.
        /// </summary>
        static private Job createJobFromMap(LuaTable jobObj)
        {
            Job job = null;
            try
            {
                job = new Job();

                // A missing key is logged and makes the indexer's ToString throw, and that lands
                // in the catch.
                if(!jobObj.hashKeys.Contains(OnDemandUtilityConstants.REQUEST_STATE))
                {
                    BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.listner] Request state is missing in job request");
                }
                job.setReqState(jobObj[OnDemandUtilityConstants.REQUEST_STATE].ToString());

                //Setting network timeout

               
                int timeout = 0;
                // TryParse leaves 0 on bad text, e.g. "30000" gives 30000 ms but "abc" gives 0,
                // and that 0 is still set as the job's timeout. Without the key, no timeout is set
                // here.
                if (jobObj.hashKeys.Contains(OnDemandUtilityConstants.NETWORK_TIMEOUT))
                {

                    int.TryParse(jobObj[OnDemandUtilityConstants.NETWORK_TIMEOUT].ToString(), out timeout);
                    job.setNetworkTimeout(timeout);



                }

                //setting request type
                if (jobObj.hashKeys.Contains(OnDemandUtilityConstants.REQUEST_TYPE))
                {
                    // Convert.ToBoolean takes a bool or text such as "true" or "False"; other text
                    // such as "yes" throws and drops the job through the catch. Without the key,
                    // setIsDownload is not called.
                    bool isDownload = System.Convert.ToBoolean(jobObj[OnDemandUtilityConstants.REQUEST_TYPE]);
                    job.setIsDownload(isDownload);


                }

                //setting url
                if (!jobObj.hashKeys.Contains(OnDemandUtilityConstants.JOB_URL))
                {
                    BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.listner] URL is missing in job request");
                }
                job.setUrl(jobObj[OnDemandUtilityConstants.JOB_URL].ToString());

                if (jobObj.hashKeys.Contains(OnDemandUtilityConstants.JOB_BLOBID))
                {
                    BinaryLogger.getSharedInstance.logDebug("BINARY[lordevel.sync.pollingThread.listner] blobid is job request" + jobObj[OnDemandUtilityConstants.JOB_BLOBID]);
                }
                else
                {
                    BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.listner] blobid is missing in job request");
                }
                job.setBlobid(jobObj[OnDemandUtilityConstants.JOB_BLOBID].ToString());
                if(!jobObj.hashKeys.Contains(OnDemandUtilityConstants.JOB_BLOBNAME))
                {
                    BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.listner] blobname is missing in job request");
                }
                job.setImageColumnName(jobObj[OnDemandUtilityConstants.JOB_BLOBNAME].ToString());

                //setting headers
                LuaTable luaTableHeaders = jobObj[OnDemandUtilityConstants.JOB_HTTP_HEADERS] as LuaTable;
                if (luaTableHeaders == null)
                {
                    BinaryLogger.getSharedInstance.logWarning("BINARY [lordevel.sync.pollingThread.listner] headers are missing in job request");
                    job.setHeaders(new Dictionary<string, string>());
                }
                else
                {
                    System.Collections.IDictionaryEnumerator enumerator = luaTableHeaders.getHashEnumerator();
                    var headers = new Dictionary<string, string>();
                    while (enumerator.MoveNext())
                    {
                        // Keys and values are converted with ToString, so values that are not
                        // strings are sent in their text form.
                        headers.Add(enumerator.Key.ToString(), enumerator.Value.ToString());
                    }

                    job.setHeaders(headers);
                }
                //setting payload
                LuaTable luaTablePayload = jobObj[OnDemandUtilityConstants.JOB_HTTP_PARAMS] as LuaTable;
                if (luaTablePayload == null)
                {
                    BinaryLogger.getSharedInstance.logWarning("BINARY [lordevel.sync.pollingThread.listner] http params are missing in job request");
                    job.setPayload(new Dictionary<string, object>());
                }
                else
                {
                    System.Collections.IDictionaryEnumerator enumerator = luaTablePayload.getHashEnumerator();
                    var jobPayload = new Dictionary<string, object>();
                    while (enumerator.MoveNext())
                    {
                        // Values keep their type, so a nested table reaches ExtractData as a
                        // LuaTable and is rewritten and serialized there.
                        jobPayload.Add(enumerator.Key.ToString(), enumerator.Value);
                    }
                    job.setPayload(jobPayload);
                }

            }
            catch (System.Exception e)
            {
                BinaryLogger.getSharedInstance.logError("BINARY[lordevel.sync.pollingThread.listner] System.Exception occured while parsing the job request with System.Exception is :" + e.ToString());
                // The partly filled Job is dropped.
                job = null;
            }
            return job;
        }

    }
}
