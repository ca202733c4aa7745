/*
 * Writes a download's parts to a file in arrival order while the network task is still producing
 * them. Events from the network task become queue entries: data parts, end markers, or completion
 * of the queue on requeue. execute reads the blob id and file path from the input context and
 * starts a background loop that takes entries one at a time and awaits each write. That loop ends
 * the task with its output context filled, deletes the partial file after a requeue, or raises an
 * error when a write fails.
 */
using BinaryDataManager.Constants;
using BinaryDataManager.Exception;
using BinaryDataManager.Misc;
using BinaryDataManager.Util;
using CollectionUtility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TaskFramework.Constants;
using TaskFramework.Core;

namespace BinaryDataManager.BinaryTask
{
    public class DataPersistentTask : LordevelSyncTask
    {
        /// <summary>
        /// Hands entries from the event handler to the writer loop. It is created in the
        /// constructor, so parts queued before execute are kept until the writer starts.
        /// </summary>
        private BlockingCollection<Chunk> queue;
        /// <summary>
        /// Holds the last size reported by the network task, or 0 when an event omits it. endTask
        /// copies it to the output context.
        /// </summary>
        private long totalFileSize;
        private FileHandler fileHandler;
        private String filePath;
        private String blobId;
        /// <summary>
        /// Sum of the buffer lengths of all chunks queued from context events; for parts of 400,
        /// 400 and 200 bytes it ends at 1000.
        /// </summary>
        private long totalBytesDownloaded;
        #region Instantiation
        public DataPersistentTask(String name) : base(name)
        {
            queue = new BlockingCollection<Chunk>();
            totalFileSize = 0;
        }

        public override void execute()
        {
            unpackInputContext();
        }
        private void unpackInputContext()
        {
            BinaryLogger.getSharedInstance.logTrace("[DataPersistentTask - unpackInputContext] Unpacking the input context..");
            // The input context is copied into a new dictionary before reading. A missing blob id
            // or file path key throws KeyNotFoundException here, before any file work starts.
            Dictionary<String, Object> input = new Dictionary<String, object>(InputContext);
            blobId = (string)input[BinaryConstants.BLOB_ID];
            filePath = (string)input[BinaryConstants.FILE_PATH];
            // The writer is started only once it has a file to write to.
            fileHandler = new FileHandler(filePath);
            // The returned task is not awaited, so execute returns while the writer keeps running
            // on the thread pool.
            DataPersister();
        }

        private Task DataPersister()
        {
            return Task.Run(() =>
            {
                WriteInputChunks();
            });
        }
        /// <summary>
        /// Awaits each write before the next Take, so parts reach the file one at a time and in
        /// queue order.
        /// </summary>
        public async void WriteInputChunks()
        {
            BinaryLogger.getSharedInstance.logTrace(" write into file as long as NetworkTask gives input chunks.");
            try
            {
                while (true)
                {

                    // Take blocks until a part arrives. Once a requeue has completed the queue it
                    // throws, and the loop ends so that the partial file is deleted below.
                    Chunk nextChunk;
                    try
                    {
                        nextChunk = queue.Take();
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }
                    // A chunk with an empty buffer is an end marker. If more entries are already
                    // waiting, the marker is skipped so the entries behind it are still written.
                    // Only a marker that leaves the queue empty ends the task.
                    if (!isInputAvailable(nextChunk))
                    {
                        if (queue.Count != 0)
                            continue;
                        BinaryLogger.getSharedInstance.logTrace("[DataPersisterThread run] isInputAvailable encountered empty chunk! End the download for " + blobId);
                        // endTask may return without ending when the state is ERRORED or QUEUED;
                        // the loop breaks either way.
                        endTask();
                        break;
                    }
                    fileHandler.SetDataToBeWritten(nextChunk);
                    try
                    {
                        await fileHandler.WriteToTheFile();
                    }
                    catch (IOException e)
                    {
                        BinaryDataException ex = new BinaryDataException(BinaryErrorConstants.CODE_FILE_OPERATION_FAILED, BinaryErrorConstants.MSG_FILE_OPERATION_FAILED + "due to" + e.Message, e, blobId);
                        raiseError(ex);
                        // Returns instead of breaking, so a failed write never reaches the QUEUED
                        // cleanup below.
                        return;
                    }

                }
                // Reached after a break, both from an end marker and from the completed queue. In
                // this class QUEUED is set only by the requeue event, so a normal ending keeps its
                // file.
                if (getTaskState() == TaskState.QUEUED)
                {
                    clearFileContents();
                }
            }
            catch (System.AggregateException e)
            {
                BinaryDataException ex = new BinaryDataException(BinaryErrorConstants.CODE_DOWNLOAD_OPERATION_INTERRUPTED, BinaryErrorConstants.MSG_DOWNLOAD_OPERATION_INTERRUPTED + "due to" + e.Message, e, blobId);
                raiseError(ex);
            }
        }

        /// <summary>
        /// Marker chunk with offsets 0 and 0. It is queued for state changes and for context events
        /// that carry no DataChunk.
        /// </summary>
        private Chunk getEmptyChunk()
        {
           return new Chunk(BinaryConstants.EMPTY_BUFFER, 0, 0);
        }
        #endregion

        #region Event Handling
        public override void taskEventReceived(TaskEvent taskEvent)
        {
            if (taskEvent == null) return;
            LordevelSyncTask eventSourceTask = taskEvent.getEventSourceTask();
            // Only NetworkTask events are handled; events from any other source are ignored.
            if (eventSourceTask is NetworkTask)
            {

                // A running-to-running event means the network task's output changed, which
                // carries a new part, read from the event's own context. Any other pair is a state
                // change.
                if (isContextChangedEvent(taskEvent))
                {
                    Chunk chunk = null;
                    if (taskEvent.getOutputContext().ContainsKey("DataChunk"))
                    {
                        chunk = (Chunk)taskEvent.getOutputContext()["DataChunk"];
                    }
                    else
                    {
                        chunk = getEmptyChunk();
                    }
                    queue.Add(chunk);
                    // Counts the buffer length of every queued chunk, including one built by
                    // getEmptyChunk.
                    totalBytesDownloaded += chunk.getChunkBuffer().Length;
                    BinaryLogger.getSharedInstance.logDebug("[DataPersistentTask - taskEventReceived] Added chunk with offset " + chunk.getOffset() + " to the queue..");
                    if (taskEvent.getOutputContext().ContainsKey(BinaryConstants.TOTAL_FILE_SIZE))
                    {
                        // Overwritten on every part, so an event without TOTAL_FILE_SIZE resets it
                        // to 0, and endTask reports whatever the last part carried.
                        totalFileSize = (long)taskEvent.getOutputContext()[BinaryConstants.TOTAL_FILE_SIZE];
                    }
                    else
                    {
                        totalFileSize = 0;
                    }
                    // Completion is only logged here. With TOTAL_FILE_SIZE 1000, a part ending at
                    // byte 1000 logs the message, but the writer keeps waiting for the network
                    // task's marker.
                    bool isCompleted = false;
                    if (taskEvent.getOutputContext().ContainsKey("IsDownloadComplete"))
                    {
                        isCompleted = (bool)taskEvent.getOutputContext()["IsDownloadComplete"];
                    }
                    // The last part queues no end marker: the network task's completed state
                    // follows it and queues one, so DownloadTask reads that state when this task
                    // ends.
                    if ((totalFileSize == chunk.getEndByte()) || (isCompleted))
                    {
                        BinaryLogger.getSharedInstance.logTrace("[DataPersistentTask - taskEventReceived] Total file size is downloaded or recevied downloadComplete flag.");
                    }
                }
                else
                {
                    BinaryLogger.getSharedInstance.logDebug("[DataPersistentTask - taskEventReceived] state received from network task " + taskEvent.getCurrentTaskState());
                    switch (taskEvent.getCurrentTaskState())
                    {
                        // ENDED, PAUSED and ABORTED all queue a marker, so the writer finishes its
                        // backlog and ends. DownloadTask then tells these cases apart by the
                        // network task's state.
                        case TaskState.ENDED:
                            queue.Add(getEmptyChunk());
                            break;
                        case TaskState.PAUSED:
                        case TaskState.ABORTED:
                            queue.Add(getEmptyChunk());
                            break;
                        case TaskState.QUEUED:
                            // QUEUED is set first, so the writer that the completed queue ends
                            // sees it and deletes the partial file.
                            setState(TaskState.QUEUED);
                            // After CompleteAdding, Take still returns the entries already queued
                            // and throws only once the queue is drained. Those parts are therefore
                            // written before the file is deleted.
                            queue.CompleteAdding();
                            break;
                        case TaskState.ERRORED:
                            // The error context is copied so that it outlives the network task's
                            // own dictionary, before the end marker lets the writer end the task.
                            errorContext = new Dictionary<string, object>(taskEvent.getErrorContext());
                            queue.Add(getEmptyChunk());
                            break;
                    }

                }
            }
        }
        private bool isContextChangedEvent(TaskEvent taskEvent)
        {
            // Running-to-running is the only pair treated as a data event; RUNNING to ENDED, for
            // example, goes to the state switch.
            return taskEvent.getPreviousTaskState() == TaskState.RUNNING
                    && taskEvent.getCurrentTaskState() == TaskState.RUNNING;
        }
        private TaskState getTaskState() { return getState; }
        #endregion Event Handling

        #region Task Ending
        private bool isInputAvailable(Chunk dataChunk)
        {
            // Judges by buffer length only, so a DataChunk with an empty buffer also acts as an
            // end marker.
            return dataChunk.getChunkBuffer().Length != 0;
        }
        private void endTask()
        {
            BinaryLogger.getSharedInstance.logTrace("[DataPersistentTask - endTask] Input is no longer available.. Ending dataPersistentTask for blobId " + blobId);
            // Leaves output and state untouched when this task is already ERRORED or QUEUED,
            // leaving the outcome to the error path or clearFileContents.
            if (getTaskState() == TaskState.ERRORED || getTaskState() == TaskState.QUEUED)
            {
                BinaryLogger.getSharedInstance.logWarning("[DataPersistentTask - endTask] received Errored task state. Need not End it again! " + blobId);
                return;
            }
            // DownloadTask takes this context when it sees ENDED, so all four values are written
            // before setState.
            DictionaryUtility.AddOrUpdateDictionary(outputContext, BinaryConstants.FILE_PATH, filePath);
            DictionaryUtility.AddOrUpdateDictionary(outputContext, BinaryConstants.BLOB_ID, blobId);
            DictionaryUtility.AddOrUpdateDictionary(outputContext, BinaryConstants.TOTAL_BYTES_DOWNLOADED, totalBytesDownloaded);
            DictionaryUtility.AddOrUpdateDictionary(outputContext, BinaryConstants.TOTAL_FILE_SIZE, totalFileSize);
            setState(TaskState.ENDED);
        }
        #endregion Task Ending

        #region Task Pausing
        private void clearFileContents()
        {
            try
            {
                // After deletion only the blob id goes to the output context. The task then
                // reports ENDED, which DownloadTask maps using the network task's QUEUED state.
                fileHandler.DeleteFile();
                DictionaryUtility.AddOrUpdateDictionary(outputContext, BinaryConstants.BLOB_ID, blobId);
                setState(TaskState.ENDED);
            }
            catch (System.Exception e)
            {
                // Any failure during deletion, not only IOException, is raised as a file-operation
                // error.
                BinaryDataException be = new BinaryDataException(BinaryErrorConstants.CODE_FILE_OPERATION_FAILED, string.Format("{0} due to {1}", BinaryErrorConstants.MSG_FILE_OPERATION_FAILED, e.Message), e, blobId);
                raiseError(be);
            }
        }
        #endregion
    }
}
