/*
 * Sends one job at a time as an HTTP POST and reports its outcome to the script's universal
 * callbacks. JobManager takes the shared instance, sets the job's timeout, then calls
 * CreatePostRequest. CreatePostRequest replaces the client and request, adds headers, turns the
 * payload into form fields through ExtractData and calls SendRequest. The request, client,
 * response, filter and cancellation source are fields of this one shared object, so each job
 * overwrites the previous job's state and jobs must run one after another. SendRequest blocks
 * until a response or an exception arrives, so callbacks run on the calling thread.
 */
using BinaryDataManager.Misc;
using BinaryUtil;
using System;
using System.Collections.Concurrent;

using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;
using Windows.Web;
using Windows.Web.Http;
using Windows.Web.Http.Filters;
using Windows.Web.Http.Headers;
using Windows.Data.Json;
using Framework;

namespace BinaryDataManager.BinaryUtil
{
    using Exception = System.Exception;

    /// <summary>
    /// There is a single shared instance, created lazily by getInstance; the private constructor
    /// keeps other code from building a second one.
    /// </summary>
    class BinaryAsyncHttpClient
    {
        private static BinaryAsyncHttpClient binaryAsyncHttpClient;
        private HttpClient Client;
        /// <summary>
        /// Every HttpClient built in CreatePostRequest wraps this filter, so the settings from the
        /// constructor apply to all jobs.
        /// </summary>
        protected HttpBaseProtocolFilter Filter;
        /// <summary>
        /// SetTimeout and SetNetworkTimeout replace this source. Its timer starts when the source
        /// is created, so the timeout counts from that call, not from the moment of sending.
        /// </summary>
        protected CancellationTokenSource Cancellationtokensource;
        /// <summary>
        /// CreatePostRequest builds this fresh for each job, and SetHeaders, SetFormData and
        /// SendRequest all act on it, so that call has to come first.
        /// </summary>
        private HttpRequestMessage RequestMessage;
        /// <summary>
        /// This is left null after a failed send and is disposed at the start of the next job.
        /// </summary>
        public HttpResponseMessage ResponseMessage;

        private BinaryAsyncHttpClient()
        {
            Filter = new HttpBaseProtocolFilter();
            // The filter never prompts the user, for credentials or anything else.
            Filter.AllowUI = false;
            // Redirects are not followed, so a 3xx response reaches SendRequest as it is. Since it
            // is not a 2xx status, it goes to the error callback, e.g. a 302 gives statusCode
            // "302" with its body under errorResponse.
            Filter.AllowAutoRedirect = false;
            // 180000 milliseconds is a three-minute timeout.
            SetTimeout(180000);
        }

        /// <summary>
        /// The first call creates the instance; every later call returns that same object with
        /// whatever state the last job left in it.
        /// </summary>
        public static BinaryAsyncHttpClient getInstance()
        {
            if (binaryAsyncHttpClient == null)
            {
                binaryAsyncHttpClient = new BinaryAsyncHttpClient();
            }
            return binaryAsyncHttpClient;
        }

        /// <summary>
        /// Only logs; SendRequest reports the failure to the script.
        /// </summary>
        protected void BuildErrors(Exception ex)
        {
            // A timeout through the cancellation token arrives as TaskCanceledException, wrapped in
            // the AggregateException of the blocking wait, and is logged as a connection abort.
            if (ex.GetBaseException() is TaskCanceledException)
            {
                BinaryLogger.getSharedInstance.logDebug("TaskCanceledException");
                BinaryLogger.getSharedInstance.logDebug("StatusCode " + (int)WebErrorStatus.ConnectionAborted);
                BinaryLogger.getSharedInstance.logDebug("StatusText " + WebErrorStatus.ConnectionAborted.ToString());
            }
            else
            {
                // WebError.GetStatus maps the innermost exception's HRESULT to a WebErrorStatus
                // for the log.
                BinaryLogger.getSharedInstance.logDebug("StatusCode " + WebError.GetStatus(ex.GetBaseException().HResult));
            }
        }

        public void SetTimeout(int milliseconds)
        {
            // Zero or a negative value is ignored and the previous source stays in place, e.g. the
            // constructor's three-minute one.
            if (milliseconds > 0)
            {
                this.Cancellationtokensource = new CancellationTokenSource(milliseconds);
            }
        }

        public void CreateRequest(string url, string requestMethod, Dictionary<string, object> UserData = null)
        {
            // Methods match case-insensitively through ToLower, so "POST" and "Post" both attach
            // an empty form body. The body goes on the current RequestMessage, so a request must
            // already have been built.
            var method = requestMethod.ToLower();
            if (method == "post")
            {
                RequestMessage.Content = new HttpFormUrlEncodedContent(new List<KeyValuePair<string, string>>());
            }
        }

        /// <summary>
        /// Builds a new request and client for each job, then sends synchronously. The payload is
        /// processed before sending, so callback errors from ExtractData happen on this thread.
        /// The previous job's client and response are disposed first.
        /// </summary>
        public void CreatePostRequest(Job job)
        {

            // The Uri constructor throws for a URL that is not absolute, and that exception leaves
            // this method before the old client and response are disposed.
            RequestMessage = new HttpRequestMessage(HttpMethod.Post, new Uri(job.getUrl()));
            Client?.Dispose();
            ResponseMessage?.Dispose();
            // A new client is built for each job on the shared Filter, so redirect and UI settings
            // carry over.
            Client = new HttpClient(Filter);
            // Null and empty header sets both skip SetHeaders.
            if (job.getHeaders() != null)
            {
                if (job.getHeaders().Count != 0)
                {
                    foreach (var header in job.getHeaders())
                    {
                        // Only header keys are logged, not their values.
                        BinaryLogger.getSharedInstance.logInfo("BINARY [lordevel.sync.pollingThread.post] Adding headers with key :" + header.Key);
                    }
                    SetHeaders(job.getHeaders());
                }

            }
            // ExtractData gives null once it has reported an error; such a job ends here.
            Dictionary<string, string> formData = ExtractData(job.getPayload(), job);
            if (formData == null)
            {
                return;
            }
            SetFormData(formData);

            SendRequest(job);


        }

        /// <summary>
        /// Turns each payload entry into a string. LuaTable values are rewritten in place and
        /// serialized to JSON, other values use ToString. An entry that throws, such as a table
        /// without "d" or "syncobjects", ends the job with the error callback and gives null.
        /// </summary>
        public Dictionary<string, string> ExtractData(Dictionary<string, object> payload, Job job)
        {
            // The form keeps the payload's keys, e.g. entries "a"→"1" and "d"→table become form
            // fields a=1 and d=<JSON of the rewritten table>.
            var extractedData = new Dictionary<string, string>();
            foreach (var entry in payload)
                {
                    // Each entry has its own try, so the first failing entry stops the loop, and
                    // the entries already converted are dropped with the returned null.
                    try
                    {

                        BinaryLogger.getSharedInstance.logTrace("BINARY **************************************************");
                        BinaryLogger.getSharedInstance.logTrace("BINARY [lordevel.sync.pollingThread.post] Adding params with key :" + entry.Key);
                        BinaryLogger.getSharedInstance.logTrace("BINARY  with value:" + entry.Value);


                        if (entry.Value is LuaTable)
                        {
                            BinaryLogger.getSharedInstance.logInfo("BINARY it is luatable");
                            Framework.LuaTable httpParams = entry.Value as Framework.LuaTable;
                            // Callbacks receive a one-element argument array holding the result
                            // dictionary.
                            Object[] resultParam = new Object[1];



                            // This has the same shape as SendRequest's error result, with
                            // statusCode "0" because no request was sent.
                            Dictionary<String, String> result = new Dictionary<string, string>();
                            result.Add(OnDemandUtilityConstants.JOB_BLOBID, job.getBlobid());
                            result.Add(OnDemandUtilityConstants.REQUEST_STATE, job.getReqState());
                            result.Add(OnDemandUtilityConstants.STATUS_CODE, "0");

                            BinaryLogger.getSharedInstance.logInfo("BINARY job request state" + job.getReqState() + " payload " + job.getPayload());
                            // Downloads skip the rewrite and send the table as the script gave it.
                            if (!job.getIsDownload())
                            {
                                JsonObject jsonPayload = new JsonObject();
                                Framework.LuaTable dLuaTable = httpParams[OnDemandUtilityConstants.SERVER_RESPONSE_D] as Framework.LuaTable;
                                Framework.LuaTable syncObjectsArray = dLuaTable[OnDemandUtilityConstants.SYNC_OBJECTS] as LuaTable;
                                // Only the first sync object is changed. This throws if "d" or
                                // "syncobjects" is missing, and the catch below reports it.
                                Framework.LuaTable syncObjectsFirstElementTable = syncObjectsArray[0] as Framework.LuaTable;



                                // Only UPLOAD_IN_PROGRESS loads a file; every other non-download
                                // state, delete included, takes the branch that clears the image
                                // column.
                                if (job.getReqState().Equals(OnDemandUtilityConstants.UPLOAD_IN_PROGRESS))
                                {
                                    BinaryLogger.getSharedInstance.logTrace("BINARY ##### inside upload flow ########################### ");

                                    // The ?. keeps a missing filePath null instead of throwing.
                                    // Backslashes become forward slashes and are written back
                                    // before the null check, e.g. C:\data\a.png is stored as
                                    // C:/data/a.png.
                                    String filepath = syncObjectsFirstElementTable[OnDemandUtilityConstants.FILE_PATH]?.ToString();
                                    syncObjectsFirstElementTable.setTable(OnDemandUtilityConstants.FILE_PATH, filepath?.Replace('\\', '/'));

                                    if (filepath == null)
                                    {
                                        Framework.LuaTable filepathTable = new LuaTable();
                                        filepathTable.setTable("errorMessage", "filePath param Not send in the upload request");
                                        result.Add(OnDemandUtilityConstants.ERROR_RESPONSE, filepathTable.ToString());


                                        resultParam[0] = result;
                                        IJSFunction errCallBack = RegisteredCallbackUtility.getUniversalErrorCallbackHandler();
                                        // Without a registered error callback, the job ends with
                                        // only a log line.
                                        if (errCallBack == null)
                                        {
                                            BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.post] Universal error callback is not registered for getNextjob handler");
                                            return null;
                                        }
                                        BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.post] Universal error callback is invoking with results:" + result.ToString());
                                        errCallBack.doExecuteClosure(resultParam, false);
                                        return null;
                                    }


                                    BinaryLogger.getSharedInstance.logDebug("BINARY Filepath received is " + filepath);

                                    //Getting Base 64 string from the file path
                                    String base64 = BlobStoreUtil.GetBase64FromFile(filepath);

                                    BinaryLogger.getSharedInstance.logDebug("BINARY Base64 in filePath " + filepath + " is " + base64);

                                    // An empty result ends the job through the error callback, in
                                    // the same result shape as the missing filePath case.
                                    if (base64.Length == 0)
                                    {
                                        //handle error
                                        Framework.LuaTable filepathTable = new LuaTable();
                                        filepathTable.setTable("errorMessage", "No content found in the file / file doesnot exists..");
                                        result.Add(OnDemandUtilityConstants.ERROR_RESPONSE, filepathTable.ToString());


                                        resultParam[0] = result;
                                        IJSFunction errCallBack = RegisteredCallbackUtility.getUniversalErrorCallbackHandler();
                                        if (errCallBack == null)
                                        {
                                            BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.post] Universal error callback is not registered for getNextjob handler");
                                            return null;
                                        }
                                        BinaryLogger.getSharedInstance.logDebug("BINARY [lordevel.sync.pollingThread.post] Universal error callback is invoking with results:");
                                        errCallBack.doExecuteClosure(resultParam, false);
                                        return null;
                                    }
                                    else
                                    {

                                        // The base64 content replaces filePath under the job's
                                        // blob name column, e.g. { filePath: "a.png" } becomes {
                                        // <blobname>: "<base64>" }.
                                        syncObjectsFirstElementTable.setTable(job.getImageColumnName(), base64);
                                        syncObjectsFirstElementTable.Remove(OnDemandUtilityConstants.FILE_PATH);
                                        // The changed tables are written back along d →
                                        // syncobjects → [0] into httpParams, which is the
                                        // payload's own table.
                                        syncObjectsArray.setTable(0, syncObjectsFirstElementTable);
                                        dLuaTable.setTable(OnDemandUtilityConstants.SYNC_OBJECTS, syncObjectsArray);
                                        httpParams.setTable(OnDemandUtilityConstants.SERVER_RESPONSE_D, dLuaTable);

                                    }


                                }
                                else
                                {
                                    BinaryLogger.getSharedInstance.logTrace("BINARY ##### inside delete flow ########################### ");
                                    // The image column is sent as an empty string, and the other
                                    // fields of the sync object are kept.
                                    syncObjectsFirstElementTable.setTable(job.getImageColumnName(), "");

                                    syncObjectsArray.setTable(0, syncObjectsFirstElementTable);
                                    dLuaTable.setTable(OnDemandUtilityConstants.SYNC_OBJECTS, syncObjectsArray);
                                    httpParams.setTable(OnDemandUtilityConstants.SERVER_RESPONSE_D, dLuaTable);

                                }
                            }

                            BinaryLogger.getSharedInstance.logTrace("BINARY json after converting from hashmap" + httpParams.ToString());

                            // LuaTableToJSON serializes the table as it stands after any rewrite
                            // above.
                            extractedData.Add(entry.Key, BaseAPI.LuaTableToJSON(httpParams));

                        }
                        else
                        {
                            // A null value throws here and ends the job through the catch.
                            extractedData.Add(entry.Key.ToString(), entry.Value.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("BINARY [lordevel.sync.pollingThread.post] Exception occured while preparing params for blob id:" + job.getBlobid() + " with exception :" + e.ToString());
                        Framework.LuaTable errorTable = new LuaTable();
                        errorTable.setTable("errorMessage", "The params of the request could not be prepared: " + e.Message);
                        Dictionary<String, String> result = new Dictionary<string, string> { { OnDemandUtilityConstants.JOB_BLOBID, job.getBlobid() }, { OnDemandUtilityConstants.REQUEST_STATE, job.getReqState() },
                            { OnDemandUtilityConstants.STATUS_CODE, "0" }, { OnDemandUtilityConstants.ERROR_RESPONSE, errorTable.ToString() } };
                        // Unlike the upload checks, a missing error callback is simply skipped by
                        // ?. and null is still returned. An exception thrown by the error callback
                        // inside the try also lands here, so that callback can run a second time
                        // for the same job.
                        RegisteredCallbackUtility.getUniversalErrorCallbackHandler()?.doExecuteClosure(new Object[] { result }, false);
                        return null;
                    }
                }
            return extractedData;
        }
        public void SetFormData(Dictionary<string, string> data)
        {
            // Each pair becomes a URL-encoded field, so the body is key=value pairs joined by &.
            // The next two lines change only the Content-Type label.
            RequestMessage.Content = new HttpFormUrlEncodedContent(data);
            // The old value is removed first, because TryAppendWithoutValidation would otherwise
            // add the JSON type next to the form content type.
            RequestMessage.Content.Headers.Remove("Content-Type");
            RequestMessage.Content.Headers.TryAppendWithoutValidation("Content-Type", "application/json; charset=utf-8");
           
        }

        public void SetHeaders(Dictionary<string, string> headers)
        {
            // Each pair goes through SetHeaders(string, string), so the same rules apply.
            foreach (KeyValuePair<string, string> entry in headers)
                SetHeaders(entry.Key, entry.Value);
        }

        public void SetContentHeaders(Dictionary<string, string> headers)
        {
            foreach (KeyValuePair<string, string> entry in headers)
                SetContentHeaders(entry.Key, entry.Value);
        }

        public void SetHeaders(string Key, String Value)
        {
            // TryAppendWithoutValidation skips the platform's format checks; its false result for
            // a header it will not take is ignored.
            RequestMessage.Headers.TryAppendWithoutValidation(Key, Value);
        }

        public void SetContentHeaders(string Key, String Value)
        {
            // This writes to the content's headers, so RequestMessage.Content must already be set,
            // e.g. by SetFormData.
            RequestMessage.Content.Headers.TryAppendWithoutValidation(Key, Value);
        }

        public void SetNetworkTimeout(int timeout)
        {
            // Unlike SetTimeout, any value is passed on: -1 means no timeout, and values below -1
            // make the CancellationTokenSource constructor throw.
            Cancellationtokensource = new CancellationTokenSource(timeout);
        }
        /// <summary>
        /// Hands the outcome to the universal callbacks in the error path's shape: a success
        /// status with the body under SERVER_RESPONSE_RESULTS, any other status or no response
        /// with the body or the reason under ERROR_RESPONSE.
        /// </summary>
        public void SendRequest(Job job)
        {
            Dictionary<String, String> result = new Dictionary<string, string> { { OnDemandUtilityConstants.JOB_BLOBID, job.getBlobid() }, { OnDemandUtilityConstants.REQUEST_STATE, job.getReqState() } };
            try
            {
                // AsTask with the token lets the timeout cancel the send. The .Result call blocks
                // and wraps any failure, cancellation included, in an AggregateException.
                ResponseMessage = Client.SendRequestAsync(RequestMessage).AsTask<HttpResponseMessage, HttpProgress>(Cancellationtokensource.Token).Result;
                // For example, a 404 stores "404" here and the body under errorResponse, while a
                // 200 stores "200" and the body under results.
                result[OnDemandUtilityConstants.STATUS_CODE] = ((int)ResponseMessage.StatusCode).ToString();
                // The body is also read with a blocking wait. An exception while reading lands in
                // the catch, which overwrites the status code already stored here with "0".
                result[ResponseMessage.IsSuccessStatusCode ? OnDemandUtilityConstants.SERVER_RESPONSE_RESULTS : OnDemandUtilityConstants.ERROR_RESPONSE] = ResponseMessage.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                BuildErrors(ex);
                // No response came for this job.
                ResponseMessage = null;
                result[OnDemandUtilityConstants.STATUS_CODE] = "0";
                // The innermost message is used, e.g. the cancellation's message rather than the
                // AggregateException wrapper's.
                result[OnDemandUtilityConstants.ERROR_RESPONSE] = ex.GetBaseException().Message;
            }
            // The results key is set only for a 2xx status, so it alone picks the callback. If the
            // chosen handler is not registered, no callback runs at all.
            IJSFunction callback = result.ContainsKey(OnDemandUtilityConstants.SERVER_RESPONSE_RESULTS) ? RegisteredCallbackUtility.getUniversalSucessCallbackHandler() : RegisteredCallbackUtility.getUniversalErrorCallbackHandler();
            callback?.doExecuteClosure(new Object[] { result }, false);
        }



    }
}
