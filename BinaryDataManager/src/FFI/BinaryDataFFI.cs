/*
 * Forwards script calls to the shared binary data manager and turns each asynchronous answer into
 * a script callback. Every public method converts its table arguments into dictionaries, calls the
 * matching manager operation and hands it a delegate. When that delegate runs, it builds a
 * LuaTable from the outcome and passes it as the only argument to either the success or the error
 * IJSFunction. Failures thrown inside a callback are logged and go no further. The only shared
 * state is the static manager reference, which each method fetches again before use.
 */
using Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using BinaryDataManager.Misc;

namespace BinaryDataManager.FFI
{
    using Exception = System.Exception;

    /// <summary>
    /// Static-only entry points. The only state is the manager reference, and every call passes
    /// straight through to it.
    /// </summary>
    public class BinaryDataFFI
    {
        /// <summary>
        /// Set by the static constructor and set again at the start of each public method, so every
        /// call uses whatever instance getInstance returns at that moment.
        /// </summary>
        static Manager.BinaryDataManager binaryDataManager;

        /// <summary>
        /// Runs once before the first use of the class, so the field already holds an instance even
        /// before any method reassigns it.
        /// </summary>
        static BinaryDataFFI()
        {
            //Get an instance of BinaryDataManager
            binaryDataManager = Manager.BinaryDataManager.getInstance();
        }

        /// <summary>
        /// Looks up the local file path of one binary column value, identified by database, table,
        /// column and primary-key values. The callback gets a table with a FilePath key on success,
        /// or the converted error dictionary on failure.
        /// </summary>
        public static void getBinaryDataFilePath(string databaseName, string tableName, string binaryColumnName, object pkTableObject, IJSFunction successCallback, IJSFunction errorCallback)
        {
            binaryDataManager = Manager.BinaryDataManager.getInstance();
            // The primary-key table is flattened to string keys and string values, and a non-table
            // argument becomes null through the as cast. The delegate runs whenever the manager
            // reports the outcome, which may be after this method has returned.
            binaryDataManager.getBinaryDataFilePath(databaseName, tableName, binaryColumnName, ConvertLuatableToDictionary(pkTableObject as LuaTable), delegate (bool success, string filePath, Dictionary<string, object> error) {
                // A fresh table for each outcome. The error branch replaces it with the converted
                // error dictionary.
                LuaTable resultTable = new LuaTable();
                if(success)
                {
                    try
                    {
                        // Each pair of backslashes in the path becomes three before it reaches the
                        // script side. A null filePath throws here; the catch below logs it, and
                        // no callback runs.
                        resultTable.setTable("FilePath", filePath.Replace("\\\\","\\\\\\"));
                        object[] resultObject = { resultTable };
                        // A null callback is skipped without any log, so the outcome is simply
                        // dropped.
                        if (successCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - getBinaryDataFilePath]  invoking successCallback ");
                            successCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        // Catches anything thrown while building the table or running the script
                        // callback, so nothing propagates back into the manager's delegate call.
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - getBinaryDataFilePath] Error in invoking successCallback " + e);
                    }
                }
                else
                {
                    // The conversion sits outside the try. A null error dictionary makes the
                    // foreach in ConvertDictionaryToLuatable throw, and that exception escapes to
                    // whoever invoked the delegate.
                    resultTable = ConvertDictionaryToLuatable(error);
                    object[] resultObject = { resultTable };
                    try
                    {                       
                        if (errorCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - getBinaryDataFilePath]  invoking errorCallback ");
                            errorCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - getBinaryDataFilePath] Error in invoking successCallback " + e);
                    }
                }
            });
        }
        /// <summary>
        /// Registers a download task for one binary value, with an optional configuration table. On
        /// success the script receives a table holding only the BlobID, which the download, pause
        /// and resume calls take as their key.
        /// </summary>
        public static void CreateTask(string databaseName, string tableName, string binaryColumnName, object pkTableObject, object downloadConfigObject, IJSFunction successCallback, IJSFunction errorCallback)
        {
            binaryDataManager = Manager.BinaryDataManager.getInstance();
            // Created before the manager call and captured by the delegate. Only the success path
            // writes to it; the error path overwrites the variable.
            LuaTable result = new LuaTable();
            // Unlike the primary key, the configuration table keeps its original value objects
            // (ConvertLuatableToDictionaryObject), so numbers and booleans reach the manager
            // unchanged.
            binaryDataManager.createTask(databaseName, tableName, binaryColumnName, ConvertLuatableToDictionary(pkTableObject as LuaTable), ConvertLuatableToDictionaryObject(downloadConfigObject as LuaTable), delegate (string blobID, bool success, Dictionary<string, object> error) {

                if (success)
                {
                    try
                    {
                        result.setTable("BlobID", blobID);
                        object[] resultObject = { result };
                        if (successCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - CreateTask]  invoking successCallback ");
                            successCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - CreateTask] Error in invoking successCallback " + e);
                    }
                }
                else
                {
                    // An error result carries only the converted error entries, not a BlobID.
                    result = ConvertDictionaryToLuatable(error);
                    object[] resultObject = { result };
                    try
                    {
                        if (errorCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - CreateTask]  invoking errorCallback ");
                            errorCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - CreateTask] Error in invoking successCallback " + e);
                    }
                }
            });
        }
        /// <summary>
        /// Starts the download for a task created earlier. On success the table holds both BlobID
        /// and FilePath; on failure it holds only the error entries.
        /// </summary>
        public static void StartDownload(string blobId, IJSFunction successCallback, IJSFunction errorCallback)
        {
            binaryDataManager = Manager.BinaryDataManager.getInstance();
            binaryDataManager.startDownload(blobId, delegate (string blobID, bool success , string filePath, Dictionary<string, object> error )
            {
                // BlobID is written before the branch. On failure, though, the variable is
                // replaced by the error table, so the BlobID does not reach the error callback.
                LuaTable resultTable = new LuaTable();
                resultTable.setTable("BlobID", blobID);

                if (success)
                {
                    try
                    {
                        // Escapes the path the same way as getBinaryDataFilePath: for example, two
                        // consecutive backslashes become three.
                        resultTable.setTable("FilePath", filePath.Replace("\\\\","\\\\\\"));
                        object[] resultObject = { resultTable };
                        if (successCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - StartDownload]  invoking successCallback ");
                            successCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - StartDownload] Error in invoking successCallback " + e);
                    }
                }
                else
                {
                    // Same escaping rule as the other error branches: a null error dictionary
                    // throws outside the try.
                    resultTable = ConvertDictionaryToLuatable(error);
                    object[] resultObject = { resultTable };
                    try
                    {
                        if (errorCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - StartDownload]  invoking errorCallback ");
                            errorCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - StartDownload] Error in invoking successCallback " + e);
                    }
                }
            });
        }

        /// <summary>
        /// Pauses a running download. The success table carries only the BlobID; the manager's
        /// output dictionary is not passed on to the script.
        /// </summary>
        public static void PauseDownload(string blobId, IJSFunction successCallback, IJSFunction errorCallback)
        {
            binaryDataManager = Manager.BinaryDataManager.getInstance();
           binaryDataManager.pauseDownload(blobId, delegate (string blobID, bool success, Dictionary<string, object> output, Dictionary<string, object> error)
            {
                LuaTable resultTable = new LuaTable();
                resultTable.setTable("BlobID", blobID);

                if (success)
                {
                    try
                    {                        
                        // resultTable already holds BlobID from before the branch, so the success
                        // payload is one key.
                        object[] resultObject = { resultTable };
                        if (successCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - PauseDownload]  invoking successCallback ");
                            successCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - PauseDownload] Error in invoking successCallback " + e);
                    }
                }
                else
                {
                    // Replaces the BlobID table, so the error callback sees only the error
                    // entries.
                    resultTable = ConvertDictionaryToLuatable(error);
                    object[] resultObject = { resultTable };
                    try
                    {
                        if (errorCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - PauseDownload]  invoking errorCallback ");
                            errorCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - PauseDownload] Error in invoking successCallback " + e);
                    }
                }
            });
        }

        /// <summary>
        /// Resumes a paused download. Results take the same shape as StartDownload: BlobID and the
        /// escaped FilePath on success, error entries otherwise.
        /// </summary>
        public static void ResumeDownload(string blobId, IJSFunction successCallback, IJSFunction errorCallback)
        {
            binaryDataManager = Manager.BinaryDataManager.getInstance();
            binaryDataManager.resumeDownload(blobId, delegate (string blobID, bool success, string filePath, Dictionary<string, object> error)
            {
                LuaTable resultTable = new LuaTable();
                resultTable.setTable("BlobID", blobID);

                if (success)
                {
                    try
                    {
                        // A null path throws here, the catch logs it, and the success callback is
                        // not invoked.
                        resultTable.setTable("FilePath", filePath.Replace("\\\\", "\\\\\\"));
                        object[] resultObject = { resultTable };
                        if (successCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - resumeDownload]  invoking successCallback ");
                            successCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - resumeDownload] Error in invoking successCallback " + e);
                    }
                }
                else
                {
                    resultTable = ConvertDictionaryToLuatable(error);
                    object[] resultObject = { resultTable };
                    try
                    {
                        if (errorCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - resumeDownload]  invoking errorCallback ");
                            errorCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - resumeDownload] Error in invoking successCallback " + e);
                    }
                }
            });
        }

        /// <summary>
        /// Script-facing name for the manager's stopDownload. Unlike pause and resume, no BlobID
        /// comes back.
        /// </summary>
        public static void CancelDownload(string blobId, IJSFunction successCallback, IJSFunction errorCallback)
        {
            binaryDataManager = Manager.BinaryDataManager.getInstance();
            binaryDataManager.stopDownload(blobId, delegate (string blobID, bool success, Dictionary<string, object> error)
            {
                // Stays empty on success, so the success callback receives a table with no keys.
                LuaTable resultTable = new LuaTable();

                if (success)
                {
                    try
                    {
                        object[] resultObject = { resultTable };
                        if (successCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - stopDownload]  invoking successCallback ");
                            successCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - stopDownload] Error in invoking successCallback " + e);
                    }
                }
                else
                {
                    // On failure the error dictionary's entries replace the empty table.
                    resultTable = ConvertDictionaryToLuatable(error);
                    object[] resultObject = { resultTable };
                    try
                    {
                        if (errorCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - stopDownload]  invoking errorCallback ");
                            errorCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - stopDownload] Error in invoking successCallback " + e);
                    }
                }
            });
        }

        /// <summary>
        /// Synchronous and without callbacks. It returns once the manager's
        /// clearBinaryDataManagerState call returns.
        /// </summary>
        public static void ClearBinaryDataManagerState()
        {
            binaryDataManager = Manager.BinaryDataManager.getInstance();
            binaryDataManager.clearBinaryDataManagerState();
        }

        /// <summary>
        /// Deletes a stored binary value. Whatever output dictionary the manager produces is
        /// converted in full and passed to the success callback.
        /// </summary>
        public static void DeleteBinaryObject(string databaseName, string tableName, string binaryColumnName, object pkTableObject, object options, IJSFunction successCallback, IJSFunction errorCallback)
        {
            binaryDataManager = Manager.BinaryDataManager.getInstance();
            LuaTable result = new LuaTable();
            binaryDataManager.deleteBinaryObject(databaseName, tableName, binaryColumnName, ConvertLuatableToDictionary(pkTableObject as LuaTable), ConvertLuatableToDictionaryObject(options as LuaTable), delegate (bool success, Dictionary<string, object> outputContext, Dictionary<string, object> error) {

                if (success)
                {
                    try
                    {
                        // The conversion sits inside the try, so a null outputContext throws, is
                        // caught and logged, and the success callback is not invoked.
                        result = ConvertDictionaryToLuatable(outputContext);
                        object[] resultObject = { result };
                        if (successCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - DeleteBinaryObject]  invoking successCallback ");
                            successCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - DeleteBinaryObject] Error in invoking successCallback " + e);
                    }
                }
                else
                {
                    // This conversion is outside the try, so a null error dictionary propagates
                    // out of the delegate.
                    result = ConvertDictionaryToLuatable(error);
                    object[] resultObject = { result };
                    try
                    {
                        if (errorCallback != null)
                        {
                            BinaryLogger.getSharedInstance.logTrace("[BinaryFFI - DeleteBinaryObject]  invoking errorCallback ");
                            errorCallback.doExecuteClosure(resultObject);
                        }
                    }
                    catch (Exception e)
                    {
                        BinaryLogger.getSharedInstance.logError("[BinaryFFI - DeleteBinaryObject] Error in invoking successCallback " + e);
                    }
                }
            });
        }
        /**
        * Helper to convert the key-values from dictionary to luatable which has to be given as output.
        */
        static private LuaTable ConvertDictionaryToLuatable(Dictionary<string, object> dictionary)
        {
            // The input must not be null, because the foreach below would throw on it. An empty
            // dictionary gives an empty table.
            LuaTable luatable = new LuaTable();

            // iterate through each key-value pair available in dictionary add the
            // entries in the luatable
            foreach (KeyValuePair<string, object> dictionaryEntry in dictionary)
            {
                // Only nested Dictionary<string, object> values are converted recursively, to any
                // depth. For example, {"code": 5, "info": {"msg": "x"}} becomes a table whose info
                // entry is itself a table. Lists and other collections are stored as they are.
                if (dictionaryEntry.Value is Dictionary<string, object>)
                {
                    LuaTable innerLuatable = ConvertDictionaryToLuatable(dictionaryEntry.Value as Dictionary<string, object>);
                    luatable.setTable(dictionaryEntry.Key, innerLuatable);
                }
                else
                {
                    // Any value that is not a nested dictionary, including null, is handed to
                    // setTable unchanged.
                    luatable.setTable(dictionaryEntry.Key, dictionaryEntry.Value);
                }
            }
            return luatable;
        }

        /**
        * Helper to convert the key-values from luatable to dictionary. This will be utilized to convert
        * the input table converted to a format that can be utilized by the data service.
        */
        static private Dictionary<string, string> ConvertLuatableToDictionary(LuaTable luatable)
        {
            // A missing table, or an argument the caller's as cast turned into null, gives null
            // rather than an empty dictionary.
            if (luatable == null)
                return null;

            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // iterate through each key-value pair available in the luatable get the
            // entries in the luatable
            IDictionaryEnumerator en = luatable.getHashEnumerator();
            while (en.MoveNext())
            {
                // Both keys and values are stringified, so the number 10 becomes "10". A null
                // value throws. Two keys with the same text, such as the number 1 and the string
                // "1", make Add throw ArgumentException.
                dictionary.Add(en.Key.ToString(), en.Value.ToString());
            }
            return dictionary;
        }

        /// <summary>
        /// Same walk as ConvertLuatableToDictionary, except that values keep their original
        /// objects. Used for option and configuration tables, whose values need not be strings.
        /// </summary>
        static private Dictionary<string, object> ConvertLuatableToDictionaryObject(LuaTable luatable)
        {
            if (luatable == null)
                return null;

            Dictionary<string, object> dictionary = new Dictionary<string, object>();

            // iterate through each key-value pair available in the luatable get the
            // entries in the luatable
            IDictionaryEnumerator en = luatable.getHashEnumerator();
            while (en.MoveNext())
            {
                // Keys are still stringified, so the same duplicate-key ArgumentException applies,
                // but null values are kept rather than throwing.
                dictionary.Add(en.Key.ToString(), en.Value);
            }
            return dictionary;
        }
    }
}
