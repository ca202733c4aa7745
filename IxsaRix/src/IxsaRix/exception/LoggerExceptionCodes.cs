/*
 * Central table of numeric error codes and their message text. Codes are grouped by range: below
 * 100 for general logger state, the 100s for logger config values, the 200s for persister config,
 * and the 300s for format and persist failures. getString maps a code to its text, building the
 * dictionary on first use, and LoggerException's coded constructors take their Message from it. A
 * code that is not in the map still works but gets a fixed fallback text.
 */
using System.Collections.Generic;

namespace IxsaRix.exception
{
    public class LoggerExceptionCodes
    {
        /// <summary>
        /// Each value here is also a dictionary key in initialize, so two fields sharing a value
        /// would make Add throw.
        /// </summary>
        public static int KEY_NOTFOUND = 1;
        public static int KEY_VALUE_TYPE_MISMATCH = 2;
        public static int LOGGER_ENGINE_NOT_INITIALIZED = 3;
        public static int LOGACCUMULATOR_NOT_INITIALIZED = 4;
        public static int LOGFILTER_NOT_INITIALIZED = 5;
        public static int LOG_STATEMENT_NOT_INITIALIZED = 6;
        public static int EMPTY_LOG_STATEMENT = 7;        
        public static int THREAD_INTERRUPTED_EXCEPTION = 10;


        /// <summary>
        /// Codes 100 to 104 have no entry in the map, so getString returns the fallback for them;
        /// 105, 107 and 108 do have entries.
        /// </summary>
        public static int INVALID_LOGGER_CONFIG = 100;
        public static int INVALID_FILTER_CONFIG = 101;
        public static int INVALID_ACCUMULATOR_CONFIG = 102;
        public static int LOGGER_CONFIG_KEY_VALUE_NOTFOUND = 103;
        public static int LOGGER_CONFIG_KEY_VALUE_TYPE_MISMATCH = 104;
        public static int INVALID_BYTESLIMIT_VALUE = 107;
        public static int INVALID_STATEMENTSCOUNT_VALUE = 108;
        public static int INVALID_LOGLEVEL_VALUE = 105;

        public static int INAVLID_PERSISTER_CONFIG = 200;
        public static int INAVLID_PERSISTER_TYPE_VALUE = 201;
        public static int PERSISTER_KEY_VALUE_NOTFOUND = 203;
        public static int PERSISTER_KEY_VALUE_TYPE_MISMATCH = 204;
        public static int INAVLID_PERSISTER_TYPE = 205;
        public static int PERSISTER_PROPERTIES_NOTFOUND = 206;
        public static int INVALID_MAX_LOGFILE_SIZE = 207;
        public static int INVALID_MAX_LOGFILES = 208;
        public static int INVALID_DUMPLOCATION = 209;
        public static int INVALID_FILENAME_PREFIX = 210;
        public static int INVALID_LOGNAME = 211;
        public static int INVALID_TIMEZONE_FORMAT = 212;
        public static int INVALID_TIMEZONE_PREFERENCE = 213;
        public static int PERSISTER_KEY_NOTFOUND = 214;
        public static int PERSISTER_PROPERTIES_NULL = 215;
        /// <summary>
        /// Declared after the other 200s codes and added last in initialize; the order has no
        /// effect on lookup.
        /// </summary>
        public static int PERSISTER_IS_DISPOSED = 216;
        
        public static int FORMAT_ERROR = 301;
        public static int PERSIST_ERROR = 302;
        /// <summary>
        /// FileLogPersister uses this code when a write, flush or rotation fails with an IO or
        /// logger error.
        /// </summary>
        public static int FILE_LOG_PERSISTER_IO_EXCEPTION = 303;
        public static int FILE_LOG_PERSISTER_FILE_PATH_EXCEPTION = 304;
        public static int FILE_LOG_PERSISTER_WRITER_CLOSE_EXCEPTION = 305;

        /// <summary>
        /// Null until the first getString or initialize call; it is replaced whole, never changed
        /// in place.
        /// </summary>
        public static Dictionary<int, string> exceptionsMap;
        public static void initialize()
        {
            // Filled under a local of the field's name and published whole below, so a reader
            // never sees a half-filled map.
            Dictionary<int, string> exceptionsMap = new Dictionary<int, string>();
            // Dictionary.Add throws ArgumentException on a repeated key. The local map is then
            // dropped and the field stays null, so the next getString tries again and throws
            // again.
            exceptionsMap.Add(KEY_NOTFOUND,"Key Not Found");
            exceptionsMap.Add(KEY_VALUE_TYPE_MISMATCH, "Key Value Type Mismatch");
            exceptionsMap.Add(LOGGER_ENGINE_NOT_INITIALIZED, "LOGGER_ENGINE_NOT_INITIALIZED");
            exceptionsMap.Add(LOGACCUMULATOR_NOT_INITIALIZED, "LOGACCUMULATOR_NOT_INITIALIZED");
            exceptionsMap.Add(LOGFILTER_NOT_INITIALIZED, "LOGFILTER_NOT_INITIALIZED");
            exceptionsMap.Add(LOG_STATEMENT_NOT_INITIALIZED, "LOG_STATEMENT_NOT_INITIALIZED");
            exceptionsMap.Add(EMPTY_LOG_STATEMENT, "EMPTY_LOG_STATEMENT");            
            exceptionsMap.Add(THREAD_INTERRUPTED_EXCEPTION, "THREAD_INTERRUPTED_EXCEPTION");
            exceptionsMap.Add(INVALID_LOGLEVEL_VALUE, "INVALID LOGLEVEL VALUE");
            exceptionsMap.Add(INVALID_STATEMENTSCOUNT_VALUE, "INVALID STATEMENTS LIMIT");
            exceptionsMap.Add(INVALID_BYTESLIMIT_VALUE, "INVALID BYTES LIMIT");
            exceptionsMap.Add(INAVLID_PERSISTER_CONFIG, "INAVLID_PERSISTER_CONFIG");
            exceptionsMap.Add(INAVLID_PERSISTER_TYPE_VALUE, "INAVLID_PERSISTER_TYPE_VALUE");            
            exceptionsMap.Add(PERSISTER_KEY_VALUE_NOTFOUND, "PERSISTER_KEY_VALUE_NOTFOUND");
            exceptionsMap.Add(PERSISTER_KEY_VALUE_TYPE_MISMATCH, "PERSISTER_KEY_VALUE_TYPE_MISMATCH");
            exceptionsMap.Add(INAVLID_PERSISTER_TYPE, "INAVLID_PERSISTER_TYPE");
            exceptionsMap.Add(PERSISTER_PROPERTIES_NOTFOUND, "PERSISTER_PROPERTIES_NOTFOUND");
            exceptionsMap.Add(INVALID_MAX_LOGFILE_SIZE, "INVALID_MAX_LOGFILE_SIZE");
            exceptionsMap.Add(INVALID_MAX_LOGFILES, "INVALID_MAX_LOGFILES");
            exceptionsMap.Add(INVALID_DUMPLOCATION, "INVALID_DUMPLOCATION");
            exceptionsMap.Add(INVALID_FILENAME_PREFIX, "INVALID_FILENAME_PREFIX");
            exceptionsMap.Add(INVALID_LOGNAME, "INVALID_LOGNAME");
            exceptionsMap.Add(INVALID_TIMEZONE_FORMAT, "INVALID_TIMEZONE_FORMAT");
            exceptionsMap.Add(INVALID_TIMEZONE_PREFERENCE, "INVALID_TIMEZONE_PREFERENCE");
            exceptionsMap.Add(PERSISTER_KEY_NOTFOUND, "PERSISTER_KEY_NOTFOUND");
            exceptionsMap.Add(PERSISTER_PROPERTIES_NULL, "PERSISTER_PROPERTIES_NULL");
            exceptionsMap.Add(FORMAT_ERROR, "FORMAT_ERROR");
            exceptionsMap.Add(PERSIST_ERROR, "PERSIST_ERROR");
            exceptionsMap.Add(FILE_LOG_PERSISTER_IO_EXCEPTION, "FILE_LOG_PERSISTER_IO_EXCEPTION");
            exceptionsMap.Add(FILE_LOG_PERSISTER_FILE_PATH_EXCEPTION, "FILE_LOG_PERSISTER_FILE_PATH_EXCEPTION");
            exceptionsMap.Add(FILE_LOG_PERSISTER_WRITER_CLOSE_EXCEPTION, "FILE_LOG_PERSISTER_WRITER_CLOSE_EXCEPTION");
            exceptionsMap.Add(PERSISTER_IS_DISPOSED, "PERSISTER_IS_DISPOSED");
            LoggerExceptionCodes.exceptionsMap = exceptionsMap;
        }

        /// <summary>
        /// The lazy initialization is not synchronized, so two threads calling at the same time can
        /// each build the map; each sees a whole one.
        /// </summary>
        public static string getString(int code)
        {
            if(exceptionsMap == null)
            {
                initialize();
            }
            string message;
            // TryGetValue leaves message null for an unknown code. For example, 303 gives
            // FILE_LOG_PERSISTER_IO_EXCEPTION, while 100 or -1 give the fallback.
            exceptionsMap.TryGetValue(code, out message);
            return ((message == null) ? "A" : message);
        }

    }
}
