/*
 * Coordinates downloads of binary column values: one shared instance keeps a DownloadTask per
 * blobId, runs at most BinaryConstants.MAX_PARALLEL_DOWNLOADS at once and reports outcomes to
 * caller-supplied delegates. Callers first call createTask, whose delegate receives the blobId
 * resolved by DownloadTaskUtil, then pass that id to startDownload, resumeDownload, pauseDownload
 * or stopDownload. A started task waits in the scheduled queue until a slot is free, then runs
 * from the in-progress queue. It reports back through taskEventReceived, which writes its state to
 * the binary metadata, calls the stored delegate and starts the oldest waiting task. Delegates run
 * while the instance lock is held.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TaskFramework.Core;
using TaskFramework.Constants;
using BinaryDataManager.BinaryTask;
using BinaryDataManager.Constants;
using BinaryDataManager.Exception;
using BinaryDataManager.Misc;
using CollectionUtility;
using static BinaryDataManager.Manager.BinaryDataHandler;
namespace BinaryDataManager.Manager
{ 
    /// <summary>
    /// Registers itself as listener on each task it queues, so state changes of running downloads
    /// arrive in taskEventReceived; the instance methods marked Synchronized lock on this object
    /// itself, not on _syncObj.
    /// </summary>
    public class BinaryDataManager : ITaskListener{

        #region fields

        /// <summary>
        /// Created on the first getInstance call and kept for the life of the process; the
        /// constructor is private, so getInstance is the only way to obtain it.
        /// </summary>
        static BinaryDataManager binaryDataManager = null;
        /// <summary>
        /// Guards only the lazy creation in getInstance; the Synchronized instance methods use the
        /// instance itself as their lock.
        /// </summary>
        static Object _syncObj = new Object();
        /// <summary>
        /// Tasks waiting for a free slot. executeDownloadTask adds at the front and
        /// startNextDownloadTask takes from the back, so waiting tasks start oldest first.
        /// </summary>
        private LinkedList<DownloadTask> scheduledQueue;
        /// <summary>
        /// Running tasks. checkAndStartExecution adds a task only while Count is below
        /// MAX_PARALLEL_DOWNLOADS; pause, stop, completion and error each remove the task, and that
        /// is when the next waiting task is tried.
        /// </summary>
        private LinkedList<DownloadTask> inProgressQueue;
        /// <summary>
        /// Holds a completed or failed task only from moveTaskToFinishedQueue until postProcess
        /// removes it again within the same taskEventReceived call.
        /// </summary>
        private LinkedList<DownloadTask> finishedQueue;

        /// <summary>
        /// One completion delegate per blobId, set by startDownload or resumeDownload; a later call
        /// for the same id replaces the earlier entry, and postProcess removes the entry before
        /// calling it.
        /// </summary>
        private Dictionary<String, onDownloadComplete> downloadCompleteHandlers;

        /// <summary>
        /// One pause delegate per blobId, stored by pauseDownload and removed by handlePauseEvent
        /// when the task reports PAUSED.
        /// </summary>
        private Dictionary<String, onDownloadPaused> downloadPauseHandlers;

        /// <summary>
        /// One cancel delegate per blobId, stored by stopDownload and removed either by
        /// handleStopEvent or by stopDownload's error path.
        /// </summary>
        private Dictionary<String, onDownloadCancelled> downloadCancelHandlers;

        /// <summary>
        /// Every task created by runcreateTask, keyed by blobId; entries leave only through
        /// deleteBinaryObject or clearBinaryDataManagerState, so completed, stopped and failed
        /// tasks stay here and can be looked up again.
        /// </summary>
        private Dictionary<String, DownloadTask> tasks;
        #endregion

        #region public_methods
        /// <summary>
        /// The null check and the creation happen under _syncObj, so two threads calling at once
        /// still get the same instance; every later call also takes the lock before returning the
        /// stored instance.
        /// </summary>
        public static BinaryDataManager getInstance(){
            lock (_syncObj){
                if (binaryDataManager == null)
                    binaryDataManager = new BinaryDataManager ();
                return binaryDataManager;
            }
        }

        private BinaryDataManager(){
            scheduledQueue = new LinkedList<DownloadTask>();
            inProgressQueue = new LinkedList<DownloadTask>();
            finishedQueue = new LinkedList<DownloadTask>();
            tasks = new Dictionary<String, DownloadTask>();
            downloadCompleteHandlers = new Dictionary<String, onDownloadComplete>();
            downloadPauseHandlers = new Dictionary<String, onDownloadPaused>();
            downloadCancelHandlers = new Dictionary<String, onDownloadCancelled>();
        }

        /// <summary>clearBinaryDataManagerState</summary>
        /// <remarks>This method and the others that read or change the tasks map, the queues and the
        /// handlers run one at a time, whichever thread calls them.</remarks>
        /// <returns>void</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void clearBinaryDataManagerState(){
            // The tasks map is emptied before the queues; the three handler maps are not touched,
            // so delegates stored for earlier blobIds stay in them.
            BinaryLogger.getSharedInstance.logInfo("[BinaryDataManager clearBinaryDataManagerState] clearing tasks map ");
            clearTasksMap();
            BinaryLogger.getSharedInstance.logInfo("[BinaryDataManager clearBinaryDataManagerState] clearing scheduled queue ");
            clearScheduledQueue();
            BinaryLogger.getSharedInstance.logInfo("[BinaryDataManager clearBinaryDataManagerState] clearing in progress queue ");
            clearInProgressQueue();
            BinaryLogger.getSharedInstance.logInfo("[BinaryDataManager clearBinaryDataManagerState] clearing finished queue ");
            clearFinishedQueue();
        }

        /// <summary>clearTasksMap</summary>
        /// <returns>void</returns>
        private void clearTasksMap(){
            if (null != tasks){
                tasks.Clear();
            }
        }

        /// <summary>clearScheduledQueue</summary>
        /// <returns>void</returns>
        private void clearScheduledQueue()
        {
            if(null != scheduledQueue)
            {
                scheduledQueue.Clear();
            }
        }

        /// <summary>clearInProgressQueue</summary>
        /// <returns>void</returns>
        private void clearInProgressQueue()
        {
            BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager clearInProgressQueue] cancelling all inProgressQueue tasks");
            // Each running task is stopped; tasks in the scheduled queue are only dropped from
            // their list by clearScheduledQueue.
            foreach (DownloadTask task in inProgressQueue)
            {
                // The listener is removed before stop is called; were it removed afterwards, a
                // STOPPED event delivered to this manager would run handleStopEvent, clearing the
                // blob's metadata and calling any stored cancel delegate.
                task.unsubscribeForTaskUpdates(this);
                task.stop();
            }
            if (null != inProgressQueue)
            {
                // These tasks leave without passing through the finished queue, so no metadata
                // update and no completion delegate follow for them.
                inProgressQueue.Clear();
            }
        }

        /// <summary>clearFinishedQueue</summary>
        /// <returns>void</returns>
        private void clearFinishedQueue()
        {
            if(null != finishedQueue)
            {
                finishedQueue.Clear();
            }
        }

        /// <summary>createTask</summary>
        /// <param name="dbname">string</param>
        /// <param name="tableName">string</param>
        /// <param name="binaryColumnName">string</param>
        /// <param name="pkTable">Dictionary with key = PrimaryKey,value = PrimaryKeyValue</param>
        /// <param name="downloadConfig">Dictionary</param>
        /// <param name="handler">onCreateTask</param>
        /// <returns>void</returns>
        public void createTask(String dbname, String tableName, String binaryColumnName, Dictionary<String, String> pkTable,
                               Dictionary<String, Object> downloadConfig, onCreateTask handler) {

            // runcreateTask runs on a separate Task so createTask returns at once; the outcome,
            // success or failure, reaches the caller only through handler, called from the thread
            // that runs that Task.
            Task task = new Task(() => {
                runcreateTask(dbname, tableName, binaryColumnName, pkTable, downloadConfig, handler);
                return;
                });
            // An exception other than BinaryDataException thrown inside runcreateTask ends in this
            // Task, which nothing here awaits, and handler is then not called.
            task.Start();
        }

        /// <summary>runcreateTask</summary>
        /// <param name="dbname">string</param>
        /// <param name="tableName">string</param>
        /// <param name="binaryColumnName">string</param>
        /// <param name="pkTable">Dictionary with key = PrimaryKey,value = PrimaryKeyValue</param>
        /// <param name="downloadConfig">Dictionary</param>
        /// <param name="handler">onCreateTask</param>
        /// <returns>void</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void runcreateTask(String dbname, String tableName, String binaryColumnName, Dictionary<String, String> pkTable,
                               Dictionary<String, Object> downloadConfig, onCreateTask handler){

            try{
                // Resolves the record from the database, table, column and primary key values; a
                // null result means no such record and becomes a failure reported to handler.
                String blobId = DownloadTaskUtil.checkAndCreateDownloadTask(dbname, tableName, binaryColumnName, pkTable);

                if (null == blobId){
                    throw new BinaryDataException(BinaryErrorConstants.CODE_BINARY_RECORD_DOES_NOT_EXIST,
                                                        BinaryErrorConstants.MSG_BINARY_RECORD_DOES_NOT_EXIST, null);
                }

                DownloadTask downloadTask = null;

                // An existing entry is reused rather than replaced, so the same DownloadTask
                // object, keeping its current state, receives the new input context; only a task
                // reading IN_PROGRESS is refused.
                if (tasks.ContainsKey(blobId)){
                    BinaryLogger.getSharedInstance.logDebug("Task for blobId " + blobId + " already exists..");
                    tasks.TryGetValue(blobId, out downloadTask);
                    if (downloadTask.getState == TaskState.IN_PROGRESS){
                        BinaryLogger.getSharedInstance.logError("[BinaryDataManager createTask] Task State is "
                        + downloadTask.getState + " Returning!! for blobId " + blobId);
                        throw new BinaryDataException(BinaryErrorConstants.CODE_TASK_ALREADY_STARTED_EXCEPTION,
                                                      BinaryErrorConstants.MSG_TASK_ALREADY_STARTED_EXCEPTION, blobId);
                    }
                } else{
                    BinaryLogger.getSharedInstance.logInfo("creating download task for blobid " + blobId);
                    downloadTask = new DownloadTask(blobId);
                }

                // Writes the blob id, source names, pkTable and target file path into the caller's
                // own downloadConfig before it is copied, so downloadConfig must not be null and
                // the caller sees these keys afterwards.
                setDownloadConfig(downloadConfig, dbname, tableName, binaryColumnName, pkTable, blobId);

                // A copy gives the task its own key set. Values such as pkTable are still shared
                // references with the caller.
                downloadTask.InputContext = new Dictionary<string, object>(downloadConfig);   // shallow copy of download config to downloadTask
                                          
                // update map with task
                tasks.AddOrUpdateDictionary(blobId, downloadTask);

                // Success is reported while the instance lock is still held, so a handler that
                // starts the download on the same thread re-enters the lock directly.
                invokeCreateTaskHandler(handler, blobId,true,null);

            }catch (BinaryDataException e) {
            
                // Only BinaryDataException is turned into a failure callback, always with a null
                // blobId and an errorContext holding the exception's errorCode and errorMessage.
                Dictionary<string, object> errorContext = getErrorContextFromException(e);
                invokeCreateTaskHandler(handler, null, false, errorContext);
            }
    }
        /// <summary>setDownloadConfig</summary>
        /// <param name="downloadConfig">Dictionary</param>
        /// <param name="dbname">string</param>
        /// <param name="tableName">string</param>
        /// <param name="binaryColumnName">string</param>
        /// <param name="pkTable">Dictionary with key = PrimaryKey,value = PrimaryKeyValue</param>
        /// <param name="blobId"><string/param>
        /// <returns>void</returns>
        private void setDownloadConfig(Dictionary<String, Object> downloadConfig, String dbname,
                                         String tableName, String binaryColumnName,
                                         Dictionary<String, String> pkTable, String blobId){

            // Existing values under these keys are overwritten, so a reused downloadConfig always
            // carries the current record's names.
            downloadConfig.AddOrUpdateDictionary(BinaryConstants.BLOB_ID, blobId);
            downloadConfig.AddOrUpdateDictionary(BinaryConstants.SOURCE_DB, dbname);
            downloadConfig.AddOrUpdateDictionary(BinaryConstants.TABLE_NAME, tableName);
            downloadConfig.AddOrUpdateDictionary(BinaryConstants.BINARY_COLUMN, binaryColumnName);
            downloadConfig.AddOrUpdateDictionary(BinaryConstants.PRIMARY_KEY_TABLE, pkTable);

            // generate file path
            String filePath = getFilePath(blobId);
            // The path comes from getFilePath, which throws BinaryDataException for a null blobId;
            // runcreateTask has already rejected null before reaching here.
            downloadConfig.AddOrUpdateDictionary(BinaryConstants.FILE_PATH, filePath);

        }
        /// <summary>getBinaryDataFilePath</summary>
        /// <param name="databaseName">string</param>
        /// <param name="tableName">string</param>
        /// <param name="binaryColumnName">string</param>
        /// <param name="primaryKeyTable">Dictionary with key = PrimaryKey,value = PrimaryKeyValue</param>
        /// <param name="filePathRecievedHandler">onFilePathReceived</param>
        /// <returns>void</returns>
        public void getBinaryDataFilePath(String databaseName, String tableName, String binaryColumnName,
                                          Dictionary<String, String> primaryKeyTable, onFilePathReceived filePathRecievedHandler){
            try{
                BinaryLogger.getSharedInstance.logTrace(String.Format(
                    "[BinaryDataManager getBinaryDataFilePath] - input received databaseName {0} tableName {1}  binaryColumn {2} primary keys {3}",
                    databaseName, tableName, binaryColumnName, primaryKeyTable));
                    
                // Not marked Synchronized: it reads nothing from the manager's tasks, queues or
                // handler maps, and both the result and failures reach filePathRecievedHandler on
                // the calling thread before this method returns.
                String filePath = DownloadTaskUtil.getFilePathForBinary(databaseName, tableName, binaryColumnName, primaryKeyTable);
                BinaryLogger.getSharedInstance.logDebug("[BinaryDataManager getBinaryDataFilePath] filePath from DownloadTaskUtil is " + filePath);
                filePathRecievedHandler(true, filePath, null);
                

            } catch (BinaryDataException e) {
                BinaryLogger.getSharedInstance.logError("[BinaryDataManager getBinaryDataFilePath] caught exception  " +e);
                Dictionary<String, Object> errorContext = getErrorContextFromException(e);
                BinaryLogger.getSharedInstance.logError("[BinaryDataManager getBinaryDataFilePath] errorContext received " + errorContext);
                filePathRecievedHandler(false, null, errorContext);
            }
        }
        /// <summary>deleteBinaryObject</summary>
        /// <param name="databaseName">string</param>
        /// <param name="tableName">string</param>
        /// <param name="binaryColumnName">string</param>
        /// <param name="primaryKeyTable">Dictionary with key = PrimaryKey,value = PrimaryKeyValue</param>
        /// <param name="options">Dictionary</param>
        /// <param name="binaryDeleteCompleteHandler">onBinaryDeleteComplete</param>
        /// <returns>void</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
         public void deleteBinaryObject(String databaseName, String tableName, String binaryColumnName,
                                       Dictionary<String, String> primaryKeyTable, Dictionary<String, Object> options,
                                       onBinaryDeleteComplete binaryDeleteCompleteHandler){
            try
            {
                BinaryLogger.getSharedInstance.logTrace(String.Format(
                    "[BinaryDataManager deleteBinaryObject] - input received databaseName {0} tableName {1}  binaryColumn {2} primary keys {3}",
                                        databaseName, tableName, binaryColumnName, primaryKeyTable));

                // DownloadTaskUtil decides whether the record exists and removes it; the Count of
                // the returned dictionary decides what follows.
                Dictionary<String, Object> deletedBinaryDataObject = DownloadTaskUtil.checkAndDeleteBinaryObject(
                                                                databaseName, tableName, binaryColumnName, primaryKeyTable, options);
                
                // With an empty result no delegate is called at all, neither for success nor for
                // failure.
                if(deletedBinaryDataObject.Count > 0)
                {
                    // The deleted record must carry its blob id under the literal key BlobID,
                    // which is then used to drop the matching task.
                    String blobId = deletedBinaryDataObject["BlobID"].ToString();
                    if (tasks.ContainsKey(blobId))
                    {
                        // Only the tasks map entry goes; the task stays in whichever queue it is
                        // in, and its stored handlers remain.
                        tasks.Remove(blobId);
                    }
                    binaryDeleteCompleteHandler(true, deletedBinaryDataObject, null);
                }

            } catch (BinaryDataException e) {
                BinaryLogger.getSharedInstance.logError("[BinaryDataManager getBinaryDataFilePath] caught exception  " + e);
                Dictionary<String, Object> errorContext = getErrorContextFromException(e);
                BinaryLogger.getSharedInstance.logError("[BinaryDataManager getBinaryDataFilePath] errorContext received " + errorContext);
                binaryDeleteCompleteHandler(false, null, errorContext);
            }
        }

        /// <summary>getFilePath</summary>
        /// <param name="blobId">String</param>
        /// <returns>String</returns>
        private String getFilePath(String blobId){

            // throw exception if blob Id null
            if (null == blobId){
                throw new BinaryDataException(BinaryErrorConstants.CODE_NULL_DOWNLOAD_TASK_ID_RECEIVED,
                    BinaryErrorConstants.MSG_NULL_DOWNLOAD_TASK_ID_RECEIVED + "for startDownload", null);
            }
            // get the full file path for the blobId
            String filePath = System.IO.Path.Combine(BinaryConstants.PARENT_DIRECTORY_PATH, blobId);

            BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager - getFilePath] File Path for the " +
                                                    "data persistent task " + filePath);

            // The path is PARENT_DIRECTORY_PATH with the blobId appended as the last segment: for
            // a parent of downloads and a blobId of b7 the result is downloads/b7 with the
            // platform separator. Path.Combine returns the blobId alone when it is itself a rooted
            // path.
            return filePath;
        }

        /// <summary>setMetadataForDownload</summary>
        /// <param name="dbname">string</param>
        /// <param name="blobId"><string/param>
        /// <param name="inputContext">Dictionary<string, object/param>
        /// <returns>void</returns>
        private void setMetadataForDownload(String dbname, String blobId, Dictionary<string, object> inputContext){
            
            // Reads the stored progress for this blob from the database named in the task's
            // context; the values come back as strings and are converted below.
            Dictionary<String, String> retrieveBinary = DownloadTaskUtil.getMetadataForBinaryDownload(dbname, blobId);
            // Convert.ToInt64 throws on a non-numeric value. A record whose blob reference has no
            // metadata row starts from nothing, with its size unknown.
            long totalBytesDownloaded = Convert.ToInt64(retrieveBinary.GetValueOrDefault(BinaryConstants.TOTAL_BYTES_DOWNLOADED));
            inputContext.AddOrUpdateDictionary(BinaryConstants.TOTAL_BYTES_DOWNLOADED, totalBytesDownloaded);

            BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager setMetadataForDownload] totalBytesDownloaded " + 
                                                    "so far " + totalBytesDownloaded);

            // A missing or zero size is not written, so a TOTAL_FILE_SIZE already in the context
            // from an earlier run stays; a value such as 1048576 is stored as a long.
            long totalFileSize = Convert.ToInt64(retrieveBinary.GetValueOrDefault("fileSize"));
            if(totalFileSize > 0){
                inputContext.AddOrUpdateDictionary(BinaryConstants.TOTAL_FILE_SIZE, totalFileSize);

                BinaryLogger.getSharedInstance.logInfo("[BinaryDataManager setMetadataForDownload] totalFileSize is " 
                                                        + totalFileSize);
            }
        }

        /// <summary>invokeCreateTaskHandler</summary>
        /// <param name="handler">onCreateTask</param>
        /// <param name="blobId">String</param>
        /// <param name="isSuccess">bool</param>
        /// <param name="errorContext">Dictionary<string, object/param>
        /// <returns>void</returns>
        private void invokeCreateTaskHandler(onCreateTask handler, String blobId, bool isSuccess, 
                                            Dictionary<String,Object> errorContext) {
            // handler may be null, in which case the outcome is dropped.
            if (null != handler){
                handler(blobId, isSuccess, errorContext);
            }
        }
        /// <summary>startDownload</summary>
        /// <param name="blobId">String</param>
        /// <param name="downloadCompleteHandler">onDownloadComplete</param>
        /// <returns>void</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void startDownload(String blobId, onDownloadComplete downloadCompleteHandler){
            // Succeeds only for a blobId already returned by createTask; the steps are the same as
            // resumeDownload's, differing only in the log and error text.
            try{
                BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager startDownload] starting download for blobId " + blobId);
                // throw if blobId is null
                if(null == blobId){
                    throw new BinaryDataException(BinaryErrorConstants.CODE_NULL_DOWNLOAD_TASK_ID_RECEIVED,
                        BinaryErrorConstants.MSG_NULL_DOWNLOAD_TASK_ID_RECEIVED +" for startDownload",null);
                }

                // throw if input BlobId is not yet created using createTask
                if (!tasks.ContainsKey(blobId)){
                    throw new BinaryDataException(BinaryErrorConstants.CODE_DOWNLOAD_TASK_NOT_CREATED,
                        BinaryErrorConstants.MSG_DOWNLOAD_TASK_NOT_CREATED + "for id" + blobId, blobId);
                }

                // The indexer cannot miss here because the ContainsKey check above runs under the
                // same lock.
                DownloadTask downloadTask = tasks[blobId];

                Dictionary<string, object> inputContext = downloadTask.getInputContext();

        
                // SOURCE_DB was put into the context by setDownloadConfig; ToString gives the
                // database name passed to createTask.
                String dbname = inputContext[BinaryConstants.SOURCE_DB].ToString();
                
                // Refreshes TOTAL_BYTES_DOWNLOADED, and TOTAL_FILE_SIZE when known, in the task's
                // context before it runs.
                setMetadataForDownload(dbname, blobId, inputContext);

                // add download complete handler
                downloadCompleteHandlers.AddOrUpdateDictionary(blobId, downloadCompleteHandler);

                // The completion delegate is already stored when executeDownloadTask runs, so a
                // task that finishes quickly still finds it; executeDownloadTask throws
                // BinaryDataException when the task's state does not allow a start, which the
                // catch below reports.
                executeDownloadTask(blobId, downloadTask);
            }catch (BinaryDataException e){
                BinaryLogger.getSharedInstance.logError("[BinaryDataManager startDownload] Caught BinaryDataException " + e);
                Dictionary<String, Object> errorContext = getErrorContextFromException(e);
                if (null != downloadCompleteHandler){
                    // Failure goes to the passed delegate directly, with NULL_FILE_PATH as the
                    // path and an errorContext holding errorCode and errorMessage.
                    downloadCompleteHandler(blobId, false, BinaryConstants.NULL_FILE_PATH, errorContext);
                }
            }
        }

        /// <summary>resumeDownload</summary>
        /// <param name="blobId">String</param>
        /// <param name="downloadCompleteHandler">onDownloadComplete</param>
        /// <returns>void</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void resumeDownload(String blobId, onDownloadComplete downloadCompleteHandler)
        {
            // Shares every step with startDownload; the state check in executeDownloadTask lets a
            // PAUSED or ERROR_ENCOUNTERED task run again, as well as an UN_SCHEDULED one.
            try
             {
                BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager resumeDownload] starting download for blobId " + blobId);
                // throw if blobId is null
                if (null == blobId)
                {
                    throw new BinaryDataException(BinaryErrorConstants.CODE_NULL_DOWNLOAD_TASK_ID_RECEIVED,
                        BinaryErrorConstants.MSG_NULL_DOWNLOAD_TASK_ID_RECEIVED +"for resumeDownload", null);
                }

                // throw if input BlobId is not yet created using createTask
                if (!tasks.ContainsKey(blobId))
                {
                    throw new BinaryDataException(BinaryErrorConstants.CODE_DOWNLOAD_TASK_NOT_CREATED,
                        $"{BinaryErrorConstants.MSG_DOWNLOAD_TASK_NOT_CREATED} for id {blobId}", blobId);
                }

                DownloadTask downloadTask = tasks[blobId];

                Dictionary<string, object> inputContext = downloadTask.getInputContext();
                

                String dbname = inputContext[BinaryConstants.SOURCE_DB].ToString();

                setMetadataForDownload(dbname, blobId, inputContext);

                // add download complete handler
                downloadCompleteHandlers.AddOrUpdateDictionary(blobId, downloadCompleteHandler);

                executeDownloadTask(blobId, downloadTask);
             }catch(BinaryDataException e)
             {
                Dictionary<string, object> errorContext = getErrorContextFromException(e);
                BinaryLogger.getSharedInstance.logError("[BinaryDataManager resumeDownload] Caught BinaryDataException " + e);
                if (null != downloadCompleteHandler)
                {
                    downloadCompleteHandler(blobId, false, BinaryConstants.NULL_FILE_PATH, errorContext);
                }
             }
        }

        /// <summary>executeDownloadTask</summary>
        /// <param name="blobId">String</param>
        /// <param name="task">DownloadTask</param>
        /// <returns>void</returns>
        private void executeDownloadTask(String blobId, DownloadTask task)
        {
            // Only UN_SCHEDULED, PAUSED and ERROR_ENCOUNTERED pass; for example a COMPLETED or
            // STOPPED task, or one already IN_PROGRESS, reaches the exception below.
            if (canTaskBeStarted(task))
            {
                // scheduleTaskToStart is called before queueing; checkAndStartExecution then
                // starts the task only if its state no longer reads PAUSED or STOPPED.
                task.scheduleTaskToStart();
                //add to scheduled queue
                BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager executeDownloadTask] good state to start task "
                    + task.getState + " for blobId " + blobId);

                // The Contains check keeps a task from standing twice in the queue, and
                // subscription happens only when the task is added, so a task still waiting from
                // an earlier call is not subscribed again.
                if (!scheduledQueue.Contains(task))
                {
                    scheduledQueue.AddFirst(task);
                    task.subscribeForTaskUpdates(this);
                }
                //check and start execution
                checkAndStartExecution(task);
            }else
            {
                BinaryLogger.getSharedInstance.logError("[BinaryDataManager executeDownloadTask]"+
                                                        "Task State is " + task.getState + " Returning!! for blobId " + blobId);
                // The error code reads as already started for every refused state, including
                // COMPLETED and STOPPED.
                throw new BinaryDataException(BinaryErrorConstants.CODE_TASK_ALREADY_STARTED_EXCEPTION,
                    BinaryErrorConstants.MSG_TASK_ALREADY_STARTED_EXCEPTION, blobId);
            }
        }

        /// <summary>canTaskBeStarted</summary>
        /// <param name="task">DownloadTask</param>
        /// <returns>bool</returns>
        private bool canTaskBeStarted(DownloadTask task)
        {
            // ERROR_ENCOUNTERED is accepted, so a failed download can be started again with the
            // same task object.
            return ((task.getState == TaskState.UN_SCHEDULED) || (task.getState == TaskState.PAUSED)
                       || (task.getState == TaskState.ERROR_ENCOUNTERED));
        }
        /// <summary>pauseDownload</summary>
        /// <param name="blobId">String</param>
        /// <param name="pauseDownloadHandler">onDownloadPaused</param>
        /// <returns>void</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void pauseDownload(String blobId, onDownloadPaused pauseDownloadHandler){

            // Only an IN_PROGRESS task can be paused; the success result arrives later through
            // handlePauseEvent when the task reports PAUSED, while any refusal is reported at once
            // to pauseDownloadHandler.
            try{

                if(null == blobId){
                    throw new BinaryDataException(BinaryErrorConstants.CODE_NULL_DOWNLOAD_TASK_ID_RECEIVED,
                        $"{BinaryErrorConstants.MSG_NULL_DOWNLOAD_TASK_ID_RECEIVED} for pauseDownload", null);
                }

                if (!tasks.ContainsKey(blobId))
                {
                    throw new BinaryDataException(BinaryErrorConstants.CODE_DOWNLOAD_TASK_NOT_CREATED,
                        $"{BinaryErrorConstants.MSG_DOWNLOAD_TASK_NOT_CREATED} for id {blobId}", blobId);
                }

                DownloadTask downloadTask = tasks[blobId];

                // A key stored with a null task is refused the same way as a missing key.
                if(null == downloadTask){
                    throw new BinaryDataException(BinaryErrorConstants.CODE_DOWNLOAD_TASK_NOT_CREATED,
                        $"{BinaryErrorConstants.MSG_DOWNLOAD_TASK_NOT_CREATED} for id {blobId}", blobId);
                }
                BinaryLogger.getSharedInstance.logInfo("[BinaryDataManager pauseDownload] taskState is " 
                    + downloadTask.getState + " blobId " + blobId);
                // throw if task not in IN_PROGRESS state
                if (downloadTask.getState == TaskState.IN_PROGRESS)
                {
                    // Stored before pause is called, because handlePauseEvent looks the delegate
                    // up with an indexer, so the entry must exist when the PAUSED event arrives.
                    downloadPauseHandlers.AddOrUpdateDictionary(blobId, pauseDownloadHandler);
                    downloadTask.pause();
                    // Removing the paused task frees a slot in the in-progress count, which the
                    // next waiting task takes.
                    inProgressQueue.Remove(downloadTask);
                    // Only the oldest waiting task is tried; if it cannot start, no other waiting
                    // task is started by this call.
                    startNextDownloadTask();
                }
                else
                {
                    throw new BinaryDataException(BinaryErrorConstants.CODE_INVALID_STATE_FOR_BINARY_OPERATION,
                        $"{BinaryErrorConstants.MSG_INVALID_STATE_FOR_BINARY_OPERATION} for pauseDownload {downloadTask.getState} ", blobId);
                }    

            } catch(BinaryDataException e){
                BinaryLogger.getSharedInstance.logError($"[BinaryDataManager pauseDownload] - caught exception {e}");
                Dictionary<string, Object> errorContext = getErrorContextFromException(e);
                if (null != pauseDownloadHandler){
                    // On refusal the output context argument is null and the errorContext holds
                    // errorCode and errorMessage.
                    pauseDownloadHandler(blobId, false, null, errorContext);
                }
            }
        }

        /// <summary>stopDownload</summary>
        /// <param name="blobId">String</param>
        /// <param name="downloadCancelHandler">onDownloadCancelled</param>
        /// <returns>void</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void stopDownload(String blobId, onDownloadCancelled downloadCancelHandler){

            // TryGetValue leaves downloadTask null for an unknown blobId, which becomes the
            // not-created failure below.
            tasks.TryGetValue(blobId, out DownloadTask downloadTask);
            try{

                if (null == downloadTask){
                    throw new BinaryDataException(BinaryErrorConstants.CODE_DOWNLOAD_TASK_NOT_CREATED,
                        $"{BinaryErrorConstants.MSG_DOWNLOAD_TASK_NOT_CREATED} for id {blobId}", blobId);
                }

                // add handlers
                downloadCancelHandlers.AddOrUpdateDictionary(blobId, downloadCancelHandler);

                // A task the manager has started stands in the in-progress queue, and may still
                // read UN_SCHEDULED until its start has run. A task that is not running (waiting,
                // never started, paused or failed) has no download to stop and is cancelled here.
                if(canTaskBeStarted(downloadTask) && !inProgressQueue.Contains(downloadTask)){
                    // The task leaves the waiting list and stops reporting to this manager, so no
                    // later event repeats the cancel handling.
                    scheduledQueue.Remove(downloadTask);
                    downloadTask.unsubscribeForTaskUpdates(this);
                    // Runs the cancel path at once: clears the binary metadata and calls the
                    // delegate stored just above with true or false.
                    handleStopEvent(downloadTask);
                }
                else if(downloadTask.getState == TaskState.IN_PROGRESS || inProgressQueue.Contains(downloadTask)){
                    // For a running task the delegate is called only later, when the task reports
                    // STOPPED and taskEventReceived runs handleStopEvent; in any other state, such
                    // as COMPLETED, nothing is done and the delegate stays stored.
                    downloadTask.stop();
                    inProgressQueue.Remove(downloadTask);
                    // Removing the task frees a slot, which the oldest waiting task may then take.
                    startNextDownloadTask();
                }
            }catch(BinaryDataException e){
                var errorContext = getErrorContextFromException(e);
                if (null != downloadCancelHandler){
                    downloadCancelHandler(blobId, false, errorContext);
                }
                downloadCancelHandlers.Remove(blobId);
            }
            
        }

        /// <summary>getErrorContextFromException</summary>
        /// <param name="bde">BinaryDataException</param>
        /// <returns>Dictionary<string, object></returns>
        private Dictionary<String, Object> getErrorContextFromException(BinaryDataException bde){
            // Builds the two-key error context used by every failure callback here except
            // postProcess's task-error case: errorCode from the exception's code and errorMessage
            // from its getErrorDomain value.
            var dict = new Dictionary<String, Object>();
            dict.Add("errorCode", bde.getErrorCode);
            dict.Add("errorMessage", bde.getErrorDomain);
            return dict;
        }
        #endregion

        #region _private_methods
        /// <summary>checkAndStartExecution</summary>
        /// <param name="task">DownloadTask</param>
        /// <returns>void</returns>
        private void checkAndStartExecution(DownloadTask task){

            // if inprogressqueue can afford a task, start executing the task
            if (inProgressQueue.Count < BinaryConstants.MAX_PARALLEL_DOWNLOADS){

                // A PAUSED or STOPPED task is left in the scheduled queue even when a slot is
                // free; when no slot is free, the task simply waits there.
                if ((task.getState == TaskState.PAUSED) || (task.getState == TaskState.STOPPED)){
                    BinaryLogger.getSharedInstance.logDebug("Task is paused. Move aside..");
                } else{
                    BinaryLogger.getSharedInstance.logInfo("InProgress queue has empty slots.. triggering download..");
                    // The task is moved to the in-progress queue before start is called, so it
                    // already counts against the limit and is found there by any event it reports.
                    scheduledQueue.Remove(task);
                    inProgressQueue.AddFirst(task);
                    task.start();
                }
            }
        }

        /// <summary>
        /// Called by each subscribed task when its state changes. The lock is re-entrant, so an
        /// event raised on a thread that already holds it, for example inside start, pause or stop
        /// called from this class, runs at once; one raised on another thread waits for the current
        /// manager call.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void taskEventReceived(TaskEvent taskEvent){

            // The event source is cast to DownloadTask; this class subscribes only DownloadTask
            // instances.
            var task = (DownloadTask)taskEvent.getEventSourceTask();

            // COMPLETED and ERROR_ENCOUNTERED both end a run; PAUSED and STOPPED go to their own
            // handlers, and any other state is ignored.
            if (isTaskCompleted(taskEvent)){
                BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager taskEventReceived] End state received from task.." 
                                                      + task + " state " + taskEvent.getCurrentTaskState());

                //remove from inProgressQueue, add to completedQueue and start next
                moveTaskToFinishedQueue(task);

                // do any post processing
                bool isTaskSuccessful = taskEvent.getCurrentTaskState() == TaskState.COMPLETED;
                // postProcess takes the task out of the finished queue again, writes
                // FILE_AVAILABLE or DOWNLOAD_FAILED to the metadata and calls the completion
                // delegate.
                postProcess(task, isTaskSuccessful);

                // Runs after the task left the in-progress queue, so its slot is free for the
                // oldest waiting task.
                startNextDownloadTask();
                
            }else if (taskEvent.getCurrentTaskState() == TaskState.PAUSED){
                handlePauseEvent(task);
            
            }else if (taskEvent.getCurrentTaskState() == TaskState.STOPPED){
                handleStopEvent(task);
            }
        }

        /// <summary>isTaskCompleted</summary>
        /// <param name="taskEvent">TaskEvent</param>
        /// <returns>bool</returns>
        private bool isTaskCompleted(TaskEvent taskEvent){
            return ((taskEvent.getCurrentTaskState() == TaskState.COMPLETED)
                  || (taskEvent.getCurrentTaskState() == TaskState.ERROR_ENCOUNTERED));
        }

        /// <summary>startNextDownloadTask</summary>
        /// <returns>void</returns>
        private void startNextDownloadTask(){

            // With an empty scheduled queue nothing happens.
            if (scheduledQueue.Count > 0){
                // Last is the entry added earliest, since new tasks go to the front: with A, B and
                // C scheduled in that order the list reads C, B, A and A is tried first.
                DownloadTask nextTask = scheduledQueue.Last();
                BinaryLogger.getSharedInstance.logDebug("[BinaryDataManager startNextDownloadTask] next task to be " +
                                                        "started " + nextTask);
                checkAndStartExecution(nextTask);
            }

        }
        /// <summary>moveTaskToFinishedQueue</summary>
        /// <param name="task">DownloadTask</param>
        /// <returns>void</returns>
        private void moveTaskToFinishedQueue(DownloadTask task){
            BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager taskEventReceived] Task " + task 
                                                    +" moved to finishedQueue ");
            inProgressQueue.Remove(task);
            finishedQueue.AddFirst(task);
        }

        /// <summary>handleStopEvent</summary>
        /// <param name="task">DownloadTask</param>
        /// <returns>void</returns>
        private void handleStopEvent(DownloadTask task){

            // The context must hold SOURCE_DB, TABLE_NAME, BINARY_COLUMN and BLOB_ID, all written
            // by setDownloadConfig when the task was created.
            task.getInputContext().TryGetValue(BinaryConstants.SOURCE_DB, out Object dbobj);
            String dbname = dbobj.ToString();

            task.getInputContext().TryGetValue(BinaryConstants.TABLE_NAME, out Object tableObj);
            String tableName = tableObj.ToString();

            task.getInputContext().TryGetValue(BinaryConstants.BINARY_COLUMN, out Object columnObj);
            String binaryColumnName = columnObj.ToString();

            task.getInputContext().TryGetValue(BinaryConstants.BLOB_ID, out Object blobIdObj);
            String blobId = blobIdObj.ToString();

            onDownloadCancelled downloadCancelHandler = null;

            // The delegate is taken and removed before the metadata is cleared, so it is called
            // once whatever the outcome, and not at all when none was stored.
            downloadCancelHandlers.TryGetValue(blobId, out downloadCancelHandler);
            downloadCancelHandlers.Remove(blobId);

            // clear binary metadata in the database for this blobId
            try
            {
                // Clears the stored binary metadata for this blob in the given database, table and
                // column; a failure is passed to the delegate as false with the exception's
                // errorContext.
                DownloadTaskUtil.clearBinaryMetadata(dbname, tableName, binaryColumnName, blobId);
            }catch(BinaryDataException e)
            {
                var errorContext = getErrorContextFromException(e);
                if (null != downloadCancelHandler)
                {
                    downloadCancelHandler(blobId, false, errorContext);
                }
                return;
            }

            if (null != downloadCancelHandler)
            {
                downloadCancelHandler(blobId, true, null);
            }
        }

        /// <summary>handlePauseEvent</summary>
        /// <param name="task">DownloadTask</param>
        /// <returns>void</returns>
        private void handlePauseEvent(DownloadTask task){

            var blobId = task.getInputContext()[BinaryConstants.BLOB_ID].ToString();
            BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager handlePauseEvent] received pause event from task "
                                   + task + " for blobId " + blobId);

            // The indexer needs an entry for this blobId, which pauseDownload stores before
            // pausing; the entry is removed so the delegate runs once.
            var pauseHandler = downloadPauseHandlers[blobId];
            downloadPauseHandlers.Remove(blobId);

            try{
                // The PAUSED state, file path and size are written to the metadata before the
                // delegate is told; a failure there is reported instead of the pause result.
                updateBinaryMetadata(task, BinaryConstants.DOWNLOAD_PAUSED);
            }catch (BinaryDataException e) {
                Dictionary<string, Object> errorContext = getErrorContextFromException(e);
                if (null != pauseHandler){
                    pauseHandler(blobId, false, null, errorContext);
                }
                return;
            }
            // The task's own error list decides the outcome: an empty list gives success with the
            // output context, otherwise failure with the error context. ErrorContext must hold a
            // List<Exception> under ERROR_CONTEXT for the cast to work.
            if (null != pauseHandler){
                // check if error encountered is null or not
                if (((List<System.Exception>)task.ErrorContext[TaskConstants.ERROR_CONTEXT]).Count == 0){
                    var outputContext = task.OutputContext.GetShallowCopy();
                    BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager handlePauseEvent] Output Context for " +
                                                        "blobId " + blobId + " is " + outputContext);
                    pauseHandler(blobId, true, outputContext, null);
                }else{
                    Dictionary<string, Object> errorContext = task.ErrorContext.GetShallowCopy();
                    BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager handlePauseEvent] Error Context for " +
                                                        "blobId " + blobId + " is " + errorContext); 
                    pauseHandler(blobId, false, null, errorContext);
               }
            }
        }

        /// <summary>updateBinaryMetadata</summary>
        /// <param name="task">DownloadTask</param>
        /// <param name="state">int</param>
        /// <returns>int</returns>
        private int updateBinaryMetadata(DownloadTask task, int state){

            // Reads InputContext and OutputContext directly; the blob id and database name come
            // from what runcreateTask stored.
            var blobId = task.InputContext[BinaryConstants.BLOB_ID].ToString();
            
            BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager updateBinaryMetadata] update for task " + task 
                                                    + " with state " + state);
            
            // Until the task puts FILE_PATH into its output, NULL_FILE_PATH is recorded as the
            // local path.
            String filePath = BinaryConstants.NULL_FILE_PATH;
            if (task.OutputContext.ContainsKey(BinaryConstants.FILE_PATH)){
                filePath = task.OutputContext[BinaryConstants.FILE_PATH].ToString();
            }
            String dbname = task.InputContext[BinaryConstants.SOURCE_DB].ToString();

            // Without TOTAL_FILE_SIZE in the output the size stays 0. The unboxing cast below
            // needs exactly a boxed long; a boxed int would throw InvalidCastException.
            long size = 0;
            if(task.OutputContext.ContainsKey(BinaryConstants.TOTAL_FILE_SIZE)){
                // The size is stored as a boxed long.
                size = (long)task.OutputContext[BinaryConstants.TOTAL_FILE_SIZE];
            }

            // update inputContext with localPath, size
            Dictionary<String, String> metaData = new Dictionary<String, String>();

            // All three values are sent as strings: DOWNLOAD_PAUSED with 2048 bytes gives state as
            // that constant's decimal text and size as 2048.
            metaData.Add("state", state.ToString());
            metaData.Add("localPath", filePath);
            metaData.Add("size", size.ToString());

            // The returned number is checked only for the value 1 in the log below, and neither
            // caller uses it.
            int updated = DownloadTaskUtil.updateBinaryMetadata(dbname, blobId, metaData);

            // update the task's state to download success for this blobId
            if(updated == 1){
                // state is also used as an index into BinaryConstants.states, so it must lie
                // within that array.
                BinaryLogger.getSharedInstance.logDebug("State of the task with blob id " + blobId + "updated to state " 
                                                         + BinaryConstants.states[state]);
            }
            return updated;
        }

        /// <summary>postProcess</summary>
        /// <param name="task">DownloadTask</param>
        /// <param name="isTaskSuccessful">bool</param>
        /// <returns>void</returns>
        private void postProcess(DownloadTask task, bool isTaskSuccessful){

            string blobId = task.getInputContext()[BinaryConstants.BLOB_ID].ToString();

            BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager postProcess] task.. "+ task + " with blobId " + blobId);

            // The metadata state follows the event: COMPLETED gives FILE_AVAILABLE and
            // ERROR_ENCOUNTERED gives DOWNLOAD_FAILED, while the delegate's outcome below follows
            // the task's error list.
            int state = isTaskSuccessful ? BinaryConstants.FILE_AVAILABLE : BinaryConstants.DOWNLOAD_FAILED;

            onDownloadComplete downloadCompleteHandler = null;
            // Taken and removed before anything can fail, so the delegate is called at most once
            // for this run.
            downloadCompleteHandlers.TryGetValue(blobId, out downloadCompleteHandler);
            downloadCompleteHandlers.Remove(blobId);

            // Ends the task's stay in the finished queue that moveTaskToFinishedQueue began.
            finishedQueue.Remove(task);

            // update in metadata
            try{
                // A metadata failure is reported to the delegate as failure even when the download
                // itself succeeded.
                updateBinaryMetadata(task, state);
            }
            catch (BinaryDataException e){
                var errorContext = getErrorContextFromException(e);
                if (null != downloadCompleteHandler){
                    downloadCompleteHandler(blobId, false, BinaryConstants.NULL_FILE_PATH, errorContext);
                }
                return;
            }

            // call application handler
            if (null != downloadCompleteHandler){
                // check if error encountered is null or not
                if (((List<System.Exception>)task.ErrorContext[TaskConstants.ERROR_CONTEXT]).Count == 0){
                    BinaryLogger.getSharedInstance.logTrace("[BinaryDataManager postProcess] outputContext for " +
                                                          "download " + task.OutputContext);
                    // A success needs FILE_PATH in the output context; the indexer throws
                    // KeyNotFoundException otherwise.
                    string filePath = task.OutputContext[BinaryConstants.FILE_PATH].ToString();
                    downloadCompleteHandler(blobId, true, filePath, null);
                } else{
                    // The whole task error dictionary is passed under the blobId as its only key,
                    // unlike the errorCode and errorMessage shape built by
                    // getErrorContextFromException.
                    Dictionary<String, Object> errorContext = new Dictionary<String, Object>();
                    errorContext.Add(blobId, task.ErrorContext);
                    downloadCompleteHandler(blobId, false, null, errorContext);
                }
            }
        }
        #endregion   
    }
}
