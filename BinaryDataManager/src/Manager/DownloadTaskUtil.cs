/*
 * Keeps local records for binary columns in a SQLite database. Each data row links to a metadata
 * row through a blobref_<column> field, and the metadata row holds localPath, size and state. Each
 * public method opens a DatabaseHandler for the given database name, directly or through a helper.
 * It reads the row's reference through getBlobRef and then creates, reads, updates or deletes the
 * metadata row. The handler is closed in a finally block. A reference of -1 means no data row
 * matched, and 0 means no metadata row is linked yet. Every select is followed by disposing the
 * statement and releasing SQLiteUtil.mutex, and failures are raised as BinaryDataException.
 */
using System;
using System.Collections.Generic;
using BinaryDataManager.Util;
using BinaryDataManager.Misc;
using SQLitePCL;
using BinaryDataManager.Constants;
using BinaryDataManager.Exception;

namespace BinaryDataManager.Manager
{
    /// <summary>
    /// All members are static and keep no state between calls. The only shared object they touch is
    /// SQLiteUtil.mutex, which is released after each select.
    /// </summary>
    public class DownloadTaskUtil
    {

        /// <summary>
        /// This method will return a metadata object for a binary downloaded already.
        /// In case there is no entry for this blobId in the Downloads And Uploads tables, and empty
        /// object will be returned.
        /// </summary>
        /// <returns>The metadata for binary download.</returns>
        /// <param name="dbname">dbname.</param>
        /// <param name="blobId">blobId.</param>
        public static Dictionary<string, string> getMetadataForBinaryDownload(string dbname, string blobId)
        {
            // Starts as null so that the finally block closes the handler only if the constructor
            // succeeded.
            DatabaseHandler dbHandler = null;
            try
            {
                dbHandler = new DatabaseHandler(dbname);
                SQLiteConnection SQLITE = dbHandler.getConnection();
                Dictionary<string, string> whereClause = new Dictionary<string, string> { { "id", blobId } };
                // Returns an empty dictionary when no metadata row has this id.
                return getBinaryMetadata(SQLITE, whereClause);
            }
            catch (BinaryDataException sqliteException)
            {
                // Wraps the error under the SQLite-failure code and attaches blobId.
                throw new BinaryDataException(BinaryErrorConstants.CODE_SQLITE_EXECUTE_FAILED, BinaryErrorConstants.MSG_SQLITE_EXECUTE_FAILED, sqliteException,blobId);
            }
            finally
            {
                dbHandler?.close();
            }

        }

        /// <summary>
        /// Reads one metadata row into string fields and adds the bytes downloaded so far. Callers
        /// pass an open connection, and this method does not close it.
        /// </summary>
        private static Dictionary<string, string> getBinaryMetadata(SQLiteConnection sqlite, Dictionary<string, string> whereClause)
        {
            Dictionary<string, string> metadata = new Dictionary<string, string>();
            SQLiteStatement statement = SQLiteUtil.ExecuteSelect(sqlite, "konysyncBLOBSTOREMANAGER", null, whereClause);
            // When no row matches, the dictionary stays empty. Callers detect this with
            // ContainsKey.
            if (statement.DataCount != 0)
            {
                metadata.Add("filePath", statement["localPath"]?.ToString());
                metadata.Add("fileSize", statement["size"]?.ToString());
                metadata.Add("state", statement["state"]?.ToString());
                // Backslashes are doubled here and halved again before the file is opened. For
                // example, C:\a\b becomes C:\\a\\b and then C:\a\b again, so the file is opened at
                // the stored path.
                string filePath = metadata["filePath"]?.ToString()?.Replace("\\","\\\\");
                // A row marked for deletion reports 0 bytes without touching the file. Any other
                // state takes the byte count from the file on disk.
                if (Convert.ToInt32(metadata["state"]) == BinaryConstants.DELETE_ACCEPTED)
                {
                    metadata.Add(BinaryConstants.TOTAL_BYTES_DOWNLOADED, "0");
                }
                else
                {
                    // The byte count comes from the file's current size, not from the size column.
                    long fileSize = new FileHandler(filePath.Replace(@"\\", "\\")).getFileSize();
                    metadata.Add(BinaryConstants.TOTAL_BYTES_DOWNLOADED, fileSize.ToString());
                }
            }
            // The statement is disposed before the shared mutex is released. Both happen whether
            // or not a row was found.
            statement.Dispose();
            SQLiteUtil.mutex.ReleaseMutex();
            return metadata;
        }

        /// <summary>
        /// this function resets the binary column state and downloaded  size
        /// </summary>
        /// <param name="dbname">dbname</param>
        /// <param name="tableName">tableName</param>
        /// <param name="binaryColumnName">BinaryColumnName</param>
        /// <param name="blobId">BlobId</param>
        /// <returns>Deleted file row count</returns>
        public static int clearBinaryMetadata(string dbname, string tableName, string binaryColumnName, string blobId)
        {

            DatabaseHandler dbHandler = null;
            SQLiteConnection sqlite = null;
            try
            {
                dbHandler = new DatabaseHandler(dbname);
                sqlite = dbHandler.getConnection();
                // The link column is named after the binary column. For example, binaryColumnName
                // "photo" gives the filter blobref_photo = blobId.
                Dictionary<string, string> whereClause = new Dictionary<string, string> { { string.Format("blobref_{0}", binaryColumnName), blobId } };
                // Writes the text "NULL" into the link. getBlobRef reads both a null value and
                // "NULL" as 0, meaning no binary is linked.
                Dictionary<string, string> updateParams = new Dictionary<string, string> { { string.Format("blobref_{0}", binaryColumnName), "NULL" } };
                // The metadata row is deleted only when exactly one data row had its link cleared.
                // If zero or several rows changed, the method returns 0 and leaves the metadata
                // row in place.
                if (SQLiteUtil.ExecuteUpdate(sqlite, tableName, updateParams, whereClause) == 1)
                {
                    Dictionary<string, string> deleteFilter = new Dictionary<string, string> { { "id", blobId } };
                    // Returns the number of metadata rows deleted by id.
                    return SQLiteUtil.ExecuteDelete(sqlite, "konysyncBLOBSTOREMANAGER", deleteFilter);
                }
                return 0;
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from SQLiteUtil, is raised again as
                // BinaryDataException with blobId attached.
                throw new BinaryDataException(BinaryErrorConstants.CODE_SQLITE_EXECUTE_FAILED, BinaryErrorConstants.MSG_SQLITE_EXECUTE_FAILED,ex, blobId);
            }
            finally
            {
                dbHandler?.close();
            }


        }


        /// <summary>
        /// This function will return the file absolute file path, if this binary has already been downloaded
        /// </summary>
        /// <param name="databaseName">database name</param>
        /// <param name="tableName">table Name</param>
        /// <param name="binaryColumnName">binary column name</param>
        /// <param name="primaryKeyTable">primary key table</param>
        /// <returns></returns>
        public static string getFilePathForBinary(string databaseName, string tableName,
            string binaryColumnName, Dictionary<string, string> primaryKeyTable)
        {
            string filePath = null;
            int blobRef = -1;
            DatabaseHandler dbHandler = null;
            try
            {
                dbHandler = new DatabaseHandler(databaseName);
                // This connection is closed before the metadata lookup below, which opens and
                // closes its own handler.
                blobRef = getBlobRef(dbHandler.getConnection(), tableName, binaryColumnName, primaryKeyTable);
            }
            catch (System.Exception ex)
            {
                BinaryLogger.getSharedInstance.logWarning("[DownloadTaskUtil getFilePathForBinary] SQLiteException thrown " + ex);
                throw new BinaryDataException(BinaryErrorConstants.CODE_SQLITE_EXECUTE_FAILED, BinaryErrorConstants.MSG_SQLITE_EXECUTE_FAILED, ex);
            }
            finally
            {
                dbHandler?.close();
            }
            BinaryLogger.getSharedInstance.logInfo("[DownloadTaskUtil getFilePathForBinary] blobRef received " + blobRef);

            // A missing data row and a row with no linked binary raise different error codes.
            if (blobRef == -1)
            {
                BinaryLogger.getSharedInstance.logError("[DownloadTaskUtil getFilePathForBinary] blobref = -1 throwing exception record doesn't exist");
                throw new BinaryDataException(BinaryErrorConstants.CODE_BINARY_RECORD_DOES_NOT_EXIST, string.Format("{0} - {1}",BinaryErrorConstants.MSG_BINARY_RECORD_DOES_NOT_EXIST,primaryKeyTable));
            }
            else if (blobRef == 0)
            {
                BinaryLogger.getSharedInstance.logWarning("[DownloadTaskUtil getFilePathForBinary] blobref = 0 throwing exception binary not downloaded");
                throw new BinaryDataException(BinaryErrorConstants.CODE_INVALID_STATE_FOR_BINARY_OPERATION, string.Format("{0} {1}",BinaryErrorConstants.MSG_INVALID_STATE_FOR_BINARY_OPERATION,"Binary File Not Downloaded."), blobRef.ToString());
            }

            BinaryLogger.getSharedInstance.logDebug("[DownloadTaskUtil getFilePathForBinary] blobref = " + blobRef + " Checking konysyncBLOBSTOREMANAGER");
            // The reference is passed as a string id to the metadata lookup.
            Dictionary<string, string> binaryMeta = getMetadataForBinaryDownload(databaseName, blobRef.ToString());
            BinaryLogger.getSharedInstance.logDebug("[DownloadTaskUtil getFilePathForBinary] binaryMeta received for blobref " + blobRef + " is " + binaryMeta);
            // A path is returned only when the metadata row exists and its state is
            // FILE_AVAILABLE. Any other state, or no row at all, raises the invalid-state error.
            if (binaryMeta.ContainsKey("filePath") && binaryMeta.ContainsKey("state") &&
                Convert.ToInt32(binaryMeta["state"]) == BinaryConstants.FILE_AVAILABLE)
            {
                filePath = binaryMeta["filePath"];
            }
            else
            {
                // A missing metadata row has no state, which the message then leaves empty.
                throw new BinaryDataException(BinaryErrorConstants.CODE_INVALID_STATE_FOR_BINARY_OPERATION,string.Format("{0} {1}",BinaryErrorConstants.MSG_INVALID_STATE_FOR_BINARY_OPERATION
                    ,binaryMeta.GetValueOrDefault("state")),blobRef.ToString());
            }

            return filePath;
        }

        /// <summary>
        /// Returns the blob id to use for a download, creating and linking a DOWNLOAD_NOT_STARTED
        /// metadata row when the data row has none. Returns null when the data row is missing or
        /// the insert fails. An existing binary that is FILE_AVAILABLE or DOWNLOAD_STARTED is
        /// refused.
        /// </summary>
        public static string checkAndCreateDownloadTask(string dbname, string tableName, string binaryColumnName, Dictionary<string, string> pkTable)
        {
            DatabaseHandler dbHandler = null;
            SQLiteConnection sqlite = null;
            try
            {

                dbHandler = new DatabaseHandler(dbname);
                sqlite = dbHandler.getConnection();

                int blobRef = getBlobRef(sqlite, tableName, binaryColumnName, pkTable);
                string blobID = null;
                // A missing data row is only logged, so blobID stays null and null is returned.
                if (blobRef == -1)
                {
                    BinaryLogger.getSharedInstance.logError("[DownloadTaskUtil checkAndCreateDownloadTask] Record doesn't exist in " + tableName + " with pkTable " + pkTable);
                }
                /// blobref = 0, create a record 
                else if (blobRef == 0)
                {
                    // The new metadata row starts in DOWNLOAD_NOT_STARTED with size 0 and an empty
                    // path.
                    long blobId = createBinaryRecord(sqlite, tableName, binaryColumnName, BinaryConstants.DOWNLOAD_NOT_STARTED);
                    BinaryLogger.getSharedInstance.logDebug("[DownloadTaskUtil checkAndCreateDownloadTask] blobId generated " + blobId);
                    // An insert result of -1 is treated as failure, and null is returned.
                    if (blobId == -1)
                    {
                        BinaryLogger.getSharedInstance.logError("[DownloadTaskUtil checkAndCreateDownloadTask] error in creating a binary record..");
                    }
                    else
                    {
                        // For example, an insert id of 7 is written into the row's
                        // blobref_<column> as "7", and "7" is returned.
                        blobRef = (int)blobId;
                        // update table and reference
                        int result = updateTableWithBlobRef(sqlite, tableName, binaryColumnName, blobRef, pkTable);
                        BinaryLogger.getSharedInstance.logDebug("[DownloadTaskUtil checkAndCreateDownloadTask] update table " + tableName + " with blobReference result " + result);
                        blobID = blobRef.ToString();
                    }

                }
                else
                {
                    blobID = blobRef.ToString();
                    Dictionary<string, string> whereClause = new Dictionary<string, string>();
                    whereClause.Add("id", blobID);
                    // A state of -1 means no metadata row has this id. The existing id is then
                    // returned without any state check.
                    int state = getBinaryState(sqlite, whereClause);

                    if (state != -1)
                    {
                        // BinaryConstants.states is indexed by the state number to get a readable
                        // name for the log.
                        BinaryLogger.getSharedInstance.logDebug("[DownloadTaskUtil checkAndCreateDownloadTask] state for binary record is " + BinaryConstants.states[state]);
                        // Any state other than these two reuses the existing id.
                        if (state == BinaryConstants.FILE_AVAILABLE || state == BinaryConstants.DOWNLOAD_STARTED)
                        {
                            // The catch block below catches this error and raises it again under
                            // the SQLite-failure code, with this error as the inner exception.
                            throw new BinaryDataException(BinaryErrorConstants.CODE_INVALID_STATE_FOR_DOWNLOAD_TASK_CREATION,
                                string.Format("{0} {1} for id {2}",BinaryErrorConstants.MSG_INVALID_STATE_FOR_DOWNLOAD_TASK_CREATION, BinaryConstants.states[state], blobID),
                                blobID);
                        }
                    }
                }
                return blobID;
            }

            catch (System.Exception ex)
            {
                BinaryLogger.getSharedInstance.logError("[DownloadTaskUtil checkAndCreateDownloadTask] SQLiteException thrown " + ex);
                throw new BinaryDataException(BinaryErrorConstants.CODE_SQLITE_EXECUTE_FAILED, BinaryErrorConstants.MSG_SQLITE_EXECUTE_FAILED, ex);
            }
            finally
            {
                dbHandler?.close();
            }

        }



        /// <summary>
        /// Each call opens and closes its own handler, so it does not share a connection with the
        /// caller.
        /// </summary>
        private static int updateRecordInTable(string dbname, string tableName, Dictionary<string, string> valuesToBeUpdated, Dictionary<string, string> whereClause)
        {
            DatabaseHandler dbHandler = null;
            try
            {
                dbHandler = new DatabaseHandler(dbname);
                SQLiteConnection sqlite = dbHandler.getConnection();
                return SQLiteUtil.ExecuteUpdate(sqlite, tableName, valuesToBeUpdated, whereClause);
            }
            catch (BinaryDataException sqliteException)
            {
                BinaryLogger.getSharedInstance.logError("[DownloadTaskUtil checkAndCreateDownloadTask] SQLiteException thrown " + sqliteException);
                throw new BinaryDataException(BinaryErrorConstants.CODE_SQLITE_EXECUTE_FAILED, BinaryErrorConstants.MSG_SQLITE_EXECUTE_FAILED, sqliteException);
            }
            finally
            {
                dbHandler?.close();
            }
        }



        /// <summary>
        /// Updates the metadata row with the given id using the supplied column values. Returns the
        /// number of rows changed, as reported by SQLiteUtil.
        /// </summary>
        public static int updateBinaryMetadata(string dbname, string blobId, Dictionary<string, string> valuesToBeUpdated)
        {
            string tableName = "konysyncBLOBSTOREMANAGER";
            Dictionary<string, string> whereClause = new Dictionary<string, string> { { "id", blobId } };
            return updateRecordInTable(dbname, tableName, valuesToBeUpdated, whereClause);
        }


        /// <summary>
        /// Returns the state of the first matching metadata row, or -1 when no row matches.
        /// </summary>
        private static int getBinaryState(SQLiteConnection sqlite,
            Dictionary<string, string> whereClause)
        {
            var colToBeRetrieved = new List<string>();
            colToBeRetrieved.Add("state");
            SQLiteStatement statement = SQLiteUtil.ExecuteSelect(sqlite, "konysyncBLOBSTOREMANAGER", colToBeRetrieved, whereClause);
            if (statement.DataCount != 0)
            {
                // Parses the stored state text as an int.
                int state = Convert.ToInt32(statement["state"]?.ToString());
                statement.Dispose();
                SQLiteUtil.mutex.ReleaseMutex();
                return state;
            }

            statement.Dispose();
            SQLiteUtil.mutex.ReleaseMutex();
            return -1;
        }


        /// <summary>
        /// creates the initial record for test binary, so that entry of this file is always present in konysyncBLOBSTOREMANAGER
        /// </summary>
        /// <returns>The binary record.</returns>
        /// <param name="sqlite">Sqlite.</param>
        /// <param name="tableName">Table name.</param>
        /// <param name="columnName">Column name.</param>
        private static long createBinaryRecord(SQLiteConnection sqlite, string tableName,
            string columnName, int state)
        {
            // Builds the row with size 0 and an empty localPath. The given state decides whether
            // the row starts as a pending download or as marked for deletion.
            Dictionary<string, string> insertParams = new Dictionary<string, string>();
            insertParams.Add("tableName", tableName);
            insertParams.Add("columnName", columnName);
            insertParams.Add("state", state.ToString());
            insertParams.Add("size", "0");
            insertParams.Add("localPath", "");
            // Returns the new row id. Callers treat -1 as a failed insert.
            return SQLiteUtil.ExecuteInsert(sqlite, "konysyncBLOBSTOREMANAGER", insertParams);
        }


        private static int updateTableWithBlobRef(SQLiteConnection sqlite, string tableName, string binaryColumnName, int blobRef,
            Dictionary<string, string> pkTable)
        {
            // The link column is blobref_ followed by the binary column name.
            string columnName = string.Format("blobref_{0}", binaryColumnName);
            Dictionary<string, string> updateParams = new Dictionary<string, string>();
            updateParams.Add(columnName, blobRef.ToString());
            // The primary-key dictionary serves as the where clause. Returns the number of rows
            // updated.
            return SQLiteUtil.ExecuteUpdate(sqlite, tableName, updateParams, pkTable);
        }

        /// <summary>
        /// Returns -1 when no row matches pkTable, 0 when the link is null or the text "NULL", and
        /// otherwise the linked metadata id.
        /// </summary>
        private static int getBlobRef(SQLiteConnection sqlite, string tableName, string binaryColumnName, Dictionary<string, string> pkTable)
        {
            string columnName = string.Format("blobref_{0}", binaryColumnName);
            List<string> columnsToRetrieve = new List<string>();
            columnsToRetrieve.Add(columnName);

            SQLiteStatement statement = SQLiteUtil.ExecuteSelect(sqlite, tableName, columnsToRetrieve, pkTable);

            if (statement.DataCount != 0)
            {
                String blobRef = statement[columnName]?.ToString();
                statement.Dispose();
                SQLiteUtil.mutex.ReleaseMutex();
                // For example, a stored "12" returns 12, while null or "NULL" returns 0.
                return (blobRef == null || blobRef.Equals("NULL")) ? 0 : Convert.ToInt32(blobRef);
            }
            statement.Dispose();
            SQLiteUtil.mutex.ReleaseMutex();
            return -1;
        }

        /// <summary>
        /// Marks the binary object for deletion, optionally deleting the local file first.
        /// </summary>
        /// <param name="databaseName">Database name.</param>
        /// <param name="tableName">Table name.</param>
        /// <param name="binaryColumnName">Binary column name.</param>
        /// <param name="primaryKeyTable">Primary key table.</param>
        /// <param name="options">Options.</param>
        public static Dictionary<string, object> checkAndDeleteBinaryObject(string databaseName, string tableName,
                                                              string binaryColumnName, Dictionary<string, string> primaryKeyTable, Dictionary<string, object> options)
        {
            DatabaseHandler dbHandler = null;
            SQLiteConnection sqlite = null;
            Dictionary<string, object> output = new Dictionary<string, object>();
            bool shouldDelete = false;
            // A missing key leaves shouldDelete false. bool.Parse accepts "true" or "True" in any
            // letter case and throws on other text.
            if (options.ContainsKey("shouldDeleteBeforeSyncSession"))
            {
                shouldDelete = bool.Parse(options["shouldDeleteBeforeSyncSession"].ToString());
            }

            /// get the blob reference
            int blobRef = -1;
            try
            {
                dbHandler = new DatabaseHandler(databaseName);
                sqlite = dbHandler.getConnection();
                blobRef = getBlobRef(sqlite, tableName, binaryColumnName, primaryKeyTable);

                if (blobRef == -1)
                {
                    BinaryLogger.getSharedInstance.logWarning("[DownloadTaskUtil checkAndDeleteBinaryObject] Record doesn't exist in " + tableName + " with pkTable " + primaryKeyTable);

                    // This error is caught by the BinaryDataException handler below and raised
                    // again under the SQLite-failure code, with "-1" as the id.
                    throw new BinaryDataException(BinaryErrorConstants.CODE_BINARY_RECORD_DOES_NOT_EXIST,
                                                        BinaryErrorConstants.MSG_BINARY_RECORD_DOES_NOT_EXIST,
                                                        blobRef.ToString());

                    /// file has never been downloaded or created so mark the file for deletion
                }
                else if (blobRef == 0)
                {
                    BinaryLogger.getSharedInstance.logWarning("[DownloadTaskUtil checkAndDeleteBinaryObject] Binary Object doesn't exist. Creating new record ");
                    /// create a record which indicates that this file will be deleted
                    blobRef = (int)createBinaryRecord(sqlite, tableName, binaryColumnName, BinaryConstants.DELETE_ACCEPTED);
                    // An insert result of -1 is treated as failure. Its error is also rewrapped by
                    // the catch below.
                    if (blobRef == -1)
                    {
                        throw new BinaryDataException(BinaryErrorConstants.CODE_SQLITE_EXECUTE_FAILED,
                                                        BinaryErrorConstants.MSG_SQLITE_EXECUTE_FAILED, blobRef.ToString());
                    }
                    /// mark it in table
                    updateTableWithBlobRef(sqlite, tableName, binaryColumnName, blobRef, primaryKeyTable);
                    BinaryLogger.getSharedInstance.logDebug("[DownloadTaskUtil checkAndDeleteBinaryObject] update table " +
                             tableName + " with blobID " + blobRef);
                }
                else
                {
                    BinaryLogger.getSharedInstance.logDebug("[DownloadTaskUtil checkAndDeleteBinaryObject] binary object exists with blod id " + blobRef);

                    Dictionary<string, string> whereClause = new Dictionary<string, string> {
                                                                                                { "id", blobRef.ToString() }
                                                                                            };
                    Dictionary<string, string> valuesToBeUpdated = new Dictionary<string, string>();

                    // getBinaryMetadata also reads the file size from disk unless the row is
                    // already DELETE_ACCEPTED. It releases the mutex before the file is deleted.
                    string filePath = getBinaryMetadata(sqlite, whereClause)["filePath"];

                    if (shouldDelete)
                    {
                        BinaryLogger.getSharedInstance.logDebug("[DownloadTaskUtil checkAndDeleteBinaryObject] deleting the file before sync session at "
                                             + filePath);
                        try
                        {
                            // The file is deleted before the state update. If the delete throws an
                            // IOException, the row keeps its old state.
                            new FileHandler(filePath).DeleteFile();
                        }
                        catch (System.IO.IOException e)
                        {
                            throw new BinaryDataException(BinaryErrorConstants.CODE_FILE_OPERATION_FAILED,
                                BinaryErrorConstants.MSG_FILE_OPERATION_FAILED,e,
                                                    blobRef.ToString());
                        }
                    }
                    BinaryLogger.getSharedInstance.logTrace("[DownloadTaskUtil checkAndDeleteBinaryObject] updating the filepath also  " + filePath);

                    // The row is marked DELETE_ACCEPTED, and localPath is written back with the
                    // path just read.
                    valuesToBeUpdated.Add("state", BinaryConstants.DELETE_ACCEPTED.ToString());
                    valuesToBeUpdated.Add("localPath", filePath);
                    SQLiteUtil.ExecuteUpdate(sqlite, "konysyncBLOBSTOREMANAGER", valuesToBeUpdated, whereClause);
                }
            }
            catch (BinaryDataException ex)
            {
                // Every BinaryDataException raised in the try block is rewrapped under the
                // SQLite-failure code, with the current blobRef as the id.
                throw new BinaryDataException(BinaryErrorConstants.CODE_SQLITE_EXECUTE_FAILED, BinaryErrorConstants.MSG_SQLITE_EXECUTE_FAILED,ex, blobRef.ToString());
            }
            finally
            {
                dbHandler?.close();
            }
            // On the new-record path, blobRef now holds the inserted id, not 0.
            string blobID = blobRef.ToString();
            output.Add("BlobID", blobID);
            // Reports the requested option as "True" or "False".
            output.Add("IsFileDeleted", shouldDelete.ToString());
            // The record is always reported as marked for deletion, because every failure above
            // throws before this point.
            output.Add("IsBinaryRecordMarkedForDelete", true.ToString());
            return output;
        }


    }
}
