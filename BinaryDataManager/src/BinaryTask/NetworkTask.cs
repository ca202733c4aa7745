/*
 * Downloads one binary blob over HTTP in byte ranges and hands each received part to the task
 * framework as output context. execute reads the input context into fields and builds the request
 * URL. Then downloadChunk and onHttpResponse call each other: each request carries a Range header
 * built from totalBytesDownloaded and chunkSize, and each 206 reply emits a chunk and advances the
 * counter. Requests continue until the known size is reached or, when the server gave no total, an
 * empty part arrives. A 200 reply carries the whole file or a JSON error envelope, and other
 * statuses raise an error. pause and stop only record a request, which the loop takes at its next
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BinaryDataManager.Constants;
using BinaryDataManager.Exception;
using BinaryDataManager.Misc;
using BinaryDataManager.Util;
using CollectionUtility;
using TaskFramework.Constants;
using TaskFramework.Core;
using Windows.Data.Json;

namespace BinaryDataManager.BinaryTask
{
    /// <summary>
    /// onHttpResponse is called directly from downloadChunk after a synchronous send, so each reply
    /// is handled on the thread that ran execute.
    /// </summary>
    public class NetworkTask : LordevelSyncTask, OnResponseCallback
    {
        /// <summary>
        /// Bytes asked for per range request. The input context can replace it, and a value of 0 or
        /// less sends no Range header.
        /// </summary>
        private int chunkSize = 1000000;
        /// <summary>
        /// Bytes received so far, which is also the first byte of the next range. A value from the
        /// input context lets a run start partway into the file.
        /// </summary>
        private long totalBytesDownloaded = 0;
        /// <summary>
        /// 0 means the total is not yet known. The first 206 reply fills it from Content-Range,
        /// unless that header gives '*' as the total.
        /// </summary>
        private long totalFileSize = 0;

        private string clientID;
        private string sessionID;

        private string url;
        private BinaryAsyncHttpClient httpClient;

        private string blobId;
        private string authKey;

        private string scopeName;
        private string tableName;
        private Dictionary<string, string> pkTable;

        private Dictionary<string, string> headers;

        /// <summary>
        /// Set when Content-Range gives '*' as the total. From then on, the end of the file is
        /// marked by an empty 206 part instead of a byte count.
        /// </summary>
        private bool isAsteriskReceived = false;

        /// <summary>
        /// A pause or stop asked for and not yet taken by the download loop.
        /// </summary>
        private TaskState? requestedState;
        /// <summary>
        /// Guards requestedState between the thread calling pause or stop and the thread running
        /// the download loop.
        /// </summary>
        private Object requestLock = new Object();

        public NetworkTask(string name) : base(name)
        {
        }

        /// <summary>
        /// Only records the request. A later stop overwrites an earlier pause, since the loop reads
        /// just the latest value.
        /// </summary>
        public override void pause()
        {
            lock (requestLock)
            {
                requestedState = TaskState.INTERRUPTED;
            }
        }

        public override void stop()
        {
            lock (requestLock)
            {
                requestedState = TaskState.ABORTED;
            }
        }

        private void unpackInputContext()
        {
            // Reads from a copy of InputContext. Every entry is optional, and a missing one leaves
            // the field at its default.
            var binaryDataObject = new Dictionary<string, Object>(InputContext);

            if (binaryDataObject.ContainsKey(BinaryConstants.CHUNK_SIZE))
                chunkSize = (int)(Double)binaryDataObject[BinaryConstants.CHUNK_SIZE];

            if (binaryDataObject.ContainsKey(BinaryConstants.TOTAL_BYTES_DOWNLOADED))
                totalBytesDownloaded = (long)binaryDataObject[BinaryConstants.TOTAL_BYTES_DOWNLOADED];

            BinaryLogger.getSharedInstance.logDebug("Starting download for " + totalBytesDownloaded);

            if (binaryDataObject.ContainsKey(BinaryConstants.TOTAL_FILE_SIZE))
                totalFileSize = (long) binaryDataObject[BinaryConstants.TOTAL_FILE_SIZE];

            if (binaryDataObject.ContainsKey(BinaryConstants.DOWNLOAD_URL))
                url = (String) binaryDataObject[BinaryConstants.DOWNLOAD_URL];
            else
                BinaryLogger.getSharedInstance.logWarning("Empty URL");

            if (binaryDataObject.ContainsKey(BinaryConstants.LORDEVEL_AUTH_HEADER))
                authKey = binaryDataObject[BinaryConstants.LORDEVEL_AUTH_HEADER].ToString();

            if (binaryDataObject.ContainsKey(BinaryConstants.HEADERS))
                headers = (Dictionary <string, string>) binaryDataObject[BinaryConstants.HEADERS];

            // Must not stay null, because the Range and auth headers are written into this
            // dictionary before every request.
            if (headers == null)
                headers = new Dictionary<string, string>();

            if (binaryDataObject.ContainsKey(BinaryConstants.BLOB_ID))
                blobId = (String) binaryDataObject[BinaryConstants.BLOB_ID];
            // A new client is made on each run, so each execute sends on a client of its own.
            httpClient = new BinaryAsyncHttpClient(blobId);

            if (binaryDataObject.ContainsKey(BinaryConstants.PRIMARY_KEY_TABLE))
                pkTable = (Dictionary<string, string>) binaryDataObject[BinaryConstants.PRIMARY_KEY_TABLE];

            if (binaryDataObject.ContainsKey(BinaryConstants.TABLE_NAME))
                tableName = (String) binaryDataObject[BinaryConstants.TABLE_NAME];

            if (binaryDataObject.ContainsKey(BinaryConstants.SCOPE_NAME))
                scopeName = (String) binaryDataObject[BinaryConstants.SCOPE_NAME];

            if (binaryDataObject.ContainsKey(BinaryConstants.SESSION_ID))
                sessionID = (String) binaryDataObject[BinaryConstants.SESSION_ID];

            if (binaryDataObject.ContainsKey(BinaryConstants.CLIENT_ID))
                clientID = (String) binaryDataObject[BinaryConstants.CLIENT_ID];

           // Runs last because the URL is built from the base URL, scope, table, key table and ids
           // read above.
           createDownloadBinaryURL();
        }

        private void downloadChunk()
        {
            // Checked before each request, so a pause or stop ends the loop between chunks.
            if (isTaskInterrupted())
            {
                BinaryLogger.getSharedInstance.logWarning("[NetworkTask downloadChunk] State is "+getState +
                                                              ". Next request will not be processed for blobId "+ blobId);
                return;
            }
            BinaryLogger.getSharedInstance.logTrace("[NetworkTask downloadChunk] Starting download for the chunk..");
            // Both headers are rewritten in the same dictionary before each request, so the Range
            // moves forward with totalBytesDownloaded.
            setRangeRequestHeader();
            setAuthKeyRequestHeader();
            // A fresh request is built per chunk, since HttpClient does not send the same
            // HttpRequestMessage twice.
            httpClient.CreateRequest(url, "get", null);
            httpClient.SetHeaders(headers);
            httpClient.SendRequest();
            httpClient.GetResponse();
            // On a 206 that is not the last part, this call leads back into downloadChunk, so each
            // further chunk adds a level of nested calls.
            onHttpResponse();
        }

        private bool isTaskInterrupted()
        {
            // A pause or stop takes effect here, where no request is out, so its event comes only
            // once the loop has stopped sending; one asked for before the task started is taken at
            // the first check.
            lock (requestLock)
            {
                if (requestedState.HasValue)
                {
                    setState(requestedState.Value);
                    requestedState = null;
                }
            }
            // FAILED also counts, so the loop stops once an error state has been set.
            return (getState == TaskState.INTERRUPTED || getState == TaskState.ABORTED || getState == TaskState.FAILED);
        }

        private void createDownloadBinaryURL()
        {
            // No separator is added between the base and the scope. For example, base "B", scope
            // "s" and table "t" give "Bs/t/binary?type=bytes".
            url = string.Format("{0}{1}/{2}/binary?type=bytes", url, scopeName, tableName);
            if (pkTable != null && pkTable.Count > 0)
            {
                foreach (var key in pkTable.Keys)
                {
                    // Each primary-key column becomes a query parameter in dictionary order; keys
                    // and values are escaped, so a value holding "&" or "=" stays one value.
                    url = string.Format("{0}&{1}={2}", url, Uri.EscapeDataString(key), Uri.EscapeDataString(pkTable[key]));
                }
            }

            // clientid and then the session id follow the key parameters, each only when present.
            if (clientID != null)
            {
                BinaryLogger.getSharedInstance.logDebug("[NetworkTask createDownloadBinaryURL] adding client id " + clientID);
                url = string.Format("{0}&{1}={2}", url, "clientid", clientID);
            }

            if (sessionID != null)
            {
                BinaryLogger.getSharedInstance.logDebug("[NetworkTask createDownloadBinaryURL] adding konysyncsessionid " + sessionID);
                url = string.Format("{0}&{1}={2}", url, "konysyncsessionid", sessionID);
            }
            BinaryLogger.getSharedInstance.logTrace("[NetworkTask createDownloadBinaryURL] URL formed for binary download " + url);
        }

        private void setAuthKeyRequestHeader()
        {
            headers.AddOrUpdateDictionary( BinaryConstants.LORDEVEL_AUTH_HEADER, authKey);
        }

        private void setRangeRequestHeader()
        {
            // Init Range Header
            if (chunkSize > 0)
            {
                // Example: with chunkSize 1000000 and 1000000 bytes already received, the range
                // runs from 1000000 to 1999999, both ends inclusive.
                var startByte = totalBytesDownloaded;
                var endByte = (totalBytesDownloaded + chunkSize - 1);

                // Clamped only once the total is known: with a total of 1500000, the end above
                // becomes 1499999, the last byte.
                if (totalFileSize > 0 && endByte > totalFileSize)
                {
                    endByte = (totalFileSize - 1);
                }
                BinaryLogger.getSharedInstance.logDebug("Setting range request header to startByte "+ startByte + " - "+ endByte);
                headers.AddOrUpdateDictionary (BinaryConstants.RANGE_HEADER,
                   string.Format(BinaryConstants.RANGE_HEADER_VALUE, startByte, endByte));
            }
        }

        public override void execute()
        {
            BinaryLogger.getSharedInstance.logTrace("unpack Input Context..");
            unpackInputContext();
            // Kept in a local because unpackInputContext replaces httpClient on every run.
            BinaryAsyncHttpClient client = httpClient;
            downloadChunk();
            // The download loop has ended here, whichever way it ended; a run resumed since then
            // has a client of its own.
            client.Dispose();
        }

        /// <summary>
        /// Returns null when the envelope reports no error, and otherwise the exception to raise.
        /// It does not throw, since any failure while parsing or reading is turned into an
        /// exception value.
        /// </summary>
        private BinaryDataException isErrorResponse(String data)
        {
            BinaryDataException exception = null;

            try
            {
                JsonObject o = JsonObject.Parse(data);
                var error = o.GetNamedObject("d");
                BinaryLogger.getSharedInstance.logDebug("D object from sync " + error);
                
                if (error == null)
                {
                    return new BinaryDataException(BinaryErrorConstants.CODE_BINARY_DOWNLOAD_FAILED,
                        BinaryErrorConstants.MSG_BINARY_DOWNLOAD_FAILED + " due to a reply without its d object", blobId);
                }

                // An error envelope yields a message built from its mfcode and msg fields.
                if (error.GetNamedBoolean("error"))
                {
                    exception = new BinaryDataException(BinaryErrorConstants.CODE_BINARY_DOWNLOAD_FAILED,
                        String.Format("{0} due to mfcode - {1} - {2}",
                        BinaryErrorConstants.MSG_BINARY_DOWNLOAD_FAILED, error.GetNamedString("mfcode"),
                        error.GetNamedString("msg")), blobId);
                }
            }
            catch (System.Exception e)
            {
                BinaryLogger.getSharedInstance.logDebug(e.StackTrace);
                // A reply that is no readable error envelope fails the download too.
                exception = new BinaryDataException(BinaryErrorConstants.CODE_BINARY_DOWNLOAD_FAILED,
                    String.Format("{0} due to {1}", BinaryErrorConstants.MSG_BINARY_DOWNLOAD_FAILED, e.Message), e, blobId);
            }
            return exception;
        }

        private void updateDownloadedBytes(int downloadedBytes)
        {
            // Counts the bytes actually received, not the bytes asked for, so a short reply still
            // sets the next range start correctly.
            totalBytesDownloaded += downloadedBytes;
            BinaryLogger.getSharedInstance.logInfo("[NetworkTask] totalBytesDownloaded updated to " + totalBytesDownloaded);
        }

        private void populateFileSizeFromHttpResponse(Dictionary<string, string> headers)
        {
            BinaryLogger.getSharedInstance.logTrace("[NetworkTask] Populate file size from Http Response..");
            // Content-Range is a content header, and the client's lookup falls back to content
            // headers to find it.
            var contentRange = httpClient.getResponseHeader("Content-Range");
            if (contentRange == null)
            {
                BinaryDataException binaryException = new BinaryDataException(BinaryErrorConstants.CODE_CONTENT_RANGE_NOT_RECEIVED,
                    BinaryErrorConstants.MSG_CONTENT_RANGE_NOT_RECEIVED, blobId);
                raiseError(binaryException);
                return;
            }
            // content range:bytes 0-200/1928
            String size = contentRange.Substring(contentRange.IndexOf('/') + 1);
            // Everything after the first '/' is the total, "1928" in the example above. With no
            // '/', IndexOf gives -1 and the whole header is parsed.
            if (size.Equals(BinaryConstants.ASTERISK))
            {
                isAsteriskReceived = true;
                BinaryLogger.getSharedInstance.logTrace("[NetworkTask] -> Asterisk Received in Content-Range");
                return;
            }
            // long.Parse throws on a non-numeric total.
            totalFileSize = long.Parse(size);
            BinaryLogger.getSharedInstance.logTrace("[NetworkTask] Total File Size calculated is " + totalFileSize);
        }

        public void onHttpResponse()
        {
            // Checked again after the reply, so a pause or stop asked for while the request was
            // out drops this reply unreported. totalBytesDownloaded is then not advanced.
            if (isTaskInterrupted())
            {
                BinaryLogger.getSharedInstance.logWarning("[NetworkTask - onHttpResponse] NetworkTask in "+getState + " return!");
                return;
            }

            BinaryLogger.getSharedInstance.logTrace("[NetworkTask onHttpResponse] handling status code "+httpClient.GetStatusCode());
            // GetResponse only returns the body stored by the last send; it sends nothing.
            byte[] responseData = httpClient.GetResponse();
            var httpStatusCode = httpClient.GetStatusCode();

            
            switch (httpStatusCode)
            {
                case 200:
                    var contentType = httpClient.getResponseHeader("content-type");

                    // On a 200 reply, a JSON body is read as a possible server error envelope, not
                    // as file data; an envelope with its error flag unset emits nothing and leaves
                    // the state unchanged, any other JSON body fails the download.
                    if (contentType != null && contentType.Equals("application/json", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var binaryException = isErrorResponse(Encoding.UTF8.GetString(responseData));
                        if (binaryException != null)
                        {
                            BinaryLogger.getSharedInstance.logError("[NetworkTask - onHttpResponse] -> Exception raised"+binaryException);
                            raiseError(binaryException);
                        }
                    }
                    else
                    {
                        //If data is downloaded in single chunk and not by range set outputContext here.
                        Chunk chunk = new Chunk(responseData, 0, responseData.Length);
                        // Each part goes out in a dictionary of its own, so the event keeps it.
                        outputContext = new Dictionary<string, Object>(outputContext);
                        BinaryLogger.getSharedInstance.logDebug("[NetworkTask - onHttpResponse] Size of total file downloaded.. "+ httpClient.GetResponse().Length);
                        outputContext.AddOrUpdateDictionary ("DataChunk", chunk);
                        outputContext.AddOrUpdateDictionary ("IsDownloadComplete", true);
                        // The total is the body length, since a 200 reply of this kind carries the
                        // file in one piece.
                        outputContext.AddOrUpdateDictionary (BinaryConstants.TOTAL_FILE_SIZE, (long)responseData.Length);
                        taskContextUpdated();
                        BinaryLogger.getSharedInstance.logDebug(
                            "[NetworkTask - onHttpResponse] - File Download Complete with status code 200!!");
                        setState(TaskState.COMPLETED);
                    }
                    // A 200 reply ends the loop; execute disposes the client once the loop has ended.
                    break;

                case 206:
                    // The total is read only from the first 206 reply. Later replies keep that
                    // value, and once '*' has been seen, no further lookup is made.
                    if (totalFileSize == 0 && !isAsteriskReceived)
                        populateFileSizeFromHttpResponse(headers);
                    
                    BinaryLogger.getSharedInstance.logDebug("[NetworkTask - onHttpResponse] Size of the chunk data downloaded... "+ responseData.Length);
                    // The offsets are the range actually received. With a total of 1928 and
                    // chunkSize 1000, the second part gets start 1000 and end 1928.
                    Chunk binaryPayload = new Chunk(responseData, totalBytesDownloaded, totalBytesDownloaded + responseData.Length);
                    outputContext = new Dictionary<string, Object>(outputContext);
                    outputContext.AddOrUpdateDictionary ("DataChunk", binaryPayload);
                    // Carries the current total, which is still 0 when Content-Range gave '*'.
                    outputContext.AddOrUpdateDictionary (BinaryConstants.TOTAL_FILE_SIZE, totalFileSize);
                    // An empty part marks the end. When the total is '*', this is the only end
                    // signal.
                    if (responseData.Length == 0) {
                        outputContext.AddOrUpdateDictionary ("IsDownloadComplete", true);
                    }
                    // Advanced before the event and before the tests below, which compare the new
                    // count with the total.
                    updateDownloadedBytes(responseData.Length);
                    taskContextUpdated();
                    if (isAsteriskReceived && responseData.Length != 0)
                    {
                        BinaryLogger.getSharedInstance.logInfo("[NetworkTask - onHttpResponse] File not completely downloaded..Calling download Chunk");
                        downloadChunk();
                    }
                    else if(!isAsteriskReceived && totalBytesDownloaded < totalFileSize)
                    {
                        BinaryLogger.getSharedInstance.logInfo("[NetworkTask - onHttpResponse] File not completely downloaded..Calling download Chunk");
                        downloadChunk();
                    }
                    else
                    {
                        BinaryLogger.getSharedInstance.logInfo("[NetworkTask - onHttpResponse] File Download Complete..");
                        setState(TaskState.COMPLETED);
                    }
                    break;

                // Status 0 is what the client reports when the send itself failed, with the
                // exception message as the reason phrase.
                case 0:
                    // failed to connect to BE
                    String reason = httpClient.ResponseMessage.ReasonPhrase;
                    BinaryLogger.getSharedInstance.logDebug(
                        "[NetworkTask - onHttpResponse] Status Code 0 -> Throwable error " + reason);
                    var connectionException = new BinaryDataException(
                        BinaryErrorConstants.CODE_FAILED_TO_CONNECT_TO_SERVER,
                        string.Format("{0} {1}",BinaryErrorConstants.MSG_FAILED_TO_CONNECT_TO_SERVER, reason), blobId);
                    raiseError(connectionException);
                    break;

                // Any other status, such as 404 or 416, raises an error with the status code in
                // its message. No further request is made.
                default:
                    BinaryLogger.getSharedInstance.logError(
                        "[NetworkTask - onHttpResponse] Status Code -> " + httpStatusCode + " Throwable error " +
                        httpClient.ResponseMessage.ReasonPhrase);
                    var httpException = new BinaryDataException(BinaryErrorConstants.CODE_HTTP_REQUEST_FAILED,
                        string.Format("{0} with status code {1}", BinaryErrorConstants.MSG_HTTP_REQUEST_FAILED,
                            httpStatusCode), blobId);
                    raiseError(httpException);
                    break;
            }
        }
    }
}
