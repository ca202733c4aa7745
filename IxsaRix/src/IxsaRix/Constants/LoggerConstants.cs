/*
 * Central constants for the logger: configuration dictionary keys, default and minimum sizes,
 * header names, time formats, and the integer codes for log levels and persistor kinds. Other
 * classes read these values instead of repeating literals, so a key here must match the spelling
 * the configuration dictionaries use. LordevelJSFacade still reads "persistors" and "threadInfo"
 * as literals, and these equal PERSISTOR_LIST and LOG_FORMAT_THREAD_INFO. The Loglevel and
 * TimeZonePreferences types declared alongside give the numeric scales that level and time zone
 * settings use.
 */
using IxsaRix.logger;
using Logger.UserHelperClasses;
using System;
using System.Collections;

namespace IxsaRix.Constants
{
    /// <summary>
    /// Libaray class for logger constants
    /// @since 8.3.0.1
    /// Modified for Adding new consts
    /// @since 8.4.0.0
    /// </summary>
    public class LoggerConstants
    {
        //the common TAG for logging
        public const String TAG = "IxsaRix";
        public const String DEVICE_INGESTION_ENDPOINT = "deviceLogs";
        public const String LORDEVEL_FABRIC_AUTHORIZATION_HEADER = "X-Lordevel-Authorization";
        //log file persistor related constants
        public const int MAX_LOGFILE_PREFIX_LENGTH = 15;
        /// <summary>
        /// Log file default size
        /// </summary>
        public const int DEFAULT_LOGFILE_SIZE_BYTES = 10 * 1024;
        /// <summary>
        /// Lower bounds for log file size and file count; the default of 10 * 1024 = 10240 bytes
        /// lies well above the 1024-byte minimum.
        /// </summary>
        public const int MIN_LOGFILE_SIZE_BYTES = 1024;
        public const int MIN_NUMBER_LOGFILES = 1;

        //Default Buffer size
        public const int DEFAULT_BYTES_LIMIT = 5120;

        //Default Statements Limit
        public const int DEFAULT_STATEMENTS_LIMIT = 20;

        /// <summary>
        /// Holds the three persistor codes boxed as ints. Because they are const fields, their
        /// values are fixed at compile time, so declaring them further down does not affect this
        /// initializer.
        /// </summary>
        public static ArrayList PERSISTOR_AVAILABLE = new ArrayList
        {
            CONSOLE_LOG_PERSISTOR,
            FILE_LOG_PERSISTOR,
            NETWORK_LOG_PERSISTOR
        };

        //default values for FilePersistor
        public const String DEFAULT_TIME_FORMAT = "dd-MM-yyyy HH.mm.ss.fff";
        public const String DEFAULT_FILE_PERSISTOR_DUMP_LOCATION = "IxsaRix";
        public const String DEFAULT_FILE_PERSISTOR_PREFIX = "LordevelLogs";
        public const String LOG_FILE_EXTENSION = ".log";

        //logger config
        public const String OFF = "OFF";
        /// <summary>
        /// Keys for the accumulator limits. LogAccumulator flushes its batch once the summed
        /// statement length reaches the bytes limit or the statement count reaches the statements
        /// limit, whichever comes first.
        /// </summary>
        public const String BYTES_LIMIT_KEY = "bytesLimit";
        public const String STATEMENTS_LIMIT_KEY = "statementsLimit";
        public const String LOGLEVEL_KEY = "logLevel";
        public const String ACCUMULATOR_CONFIG_KEY = "accumulatorConfig";
        public const String LOGFILTER_CONFIG_KEY = "logFilterConfig";
        public const String FORMATTER_CONFIG_KEY = "formatterConfig";
        public const String TIMEFORMAT_KEY = "timeFormat";
        public const String TIMEZONE_KEY = "timeZone";
        public const String APP_SESSION_ID_KEY = "sessionID";
        //console config
        public const String APP_INFO_KEY = "appInfo";
        public const String APP_ID_KEY = "appID";
        public const String APP_VERSION_KEY = "appVersion";
        public const String OVERRIDE_CONFIG = "OverrideConfig";

        /// <summary>
        /// Must stay equal to the literal "persistors" that LordevelJSFacade.setConfig looks up to
        /// find the list of persistor dictionaries.
        /// </summary>
        public const String PERSISTOR_LIST = "persistors";
        public const String PERSISTOR_ACTIVATION_LIST = "activatedPersistorList";
        //persist instance config
        public const String TYPE_KEY = "type";
        public const String PROPERTIES_KEY = "properties";
        public const String DUMPLOCATION_KEY = "dumpLocation";
        public const String MAX_NUMBER_LOGFILES_KEY = "maxNumberOfLogFiles";
        public const String MAX_FILESIZE_KEY = "maxFileSize";
        public const String LOG_FILENAME_PREFIX_KEY = "logFileNamePrefix";
        public const String MAX_BUFFER_SIZE = "maxBufferSize";

        public const String URL_FOR_NETWORKSERVICE = "URL";
        public const String DEVICE_LOG_LEVEL_HEADER = "X-LORDEVEL-DEVICE-LOG-LEVEL";


        public const int MIN_BUFFER_SIZE = 100;
        public const int MIN_LOG_ACCUMULATOR_STATEMENTS = 1;
        public const int MIN_LOG_ACCUMULATOR_BYTESLIMIT = 100;

        /// <summary>
        /// Key: To set the log statement object inside message key
        /// </summary>
        public const String LOG_STATEMENTS_KEY = "logStatements";

        public const String LOG_FILE_DIRECTORY_KEY = "logs";

        /// <summary>
        /// @since 8.3.0.1
        /// </summary>
        public const int MIN_LOGLEVEL_VALUE = (int)Loglevel.LogLevel.NONE;
        /// <summary>
        /// @since 8.3.0.1
        /// </summary>
        public const int MAX_LOGLEVEL_VALUE = (int)Loglevel.LogLevel.ALL;
        /// <summary>
        /// @since 8.3.0.1
        /// </summary>

        public const String LOG_FORMAT_MESSAGE = "message";
        /// <summary>
        /// Same string as the key that LordevelJSFacade writes "JSThread" under before each log
        /// call.
        /// </summary>
        public const String LOG_FORMAT_THREAD_INFO = "threadInfo";
        public const String LOG_FORMAT_FILENAME = "fileName";
        public const String LOG_FORMAT_CLASSNAME = "className";
        public const String LOG_FORMAT_METHODNAME = "methodName";
        public const String LOG_FORMAT_LINENO = "lineNo";

        //@Since 8.3.0
        public const int NUMBER_OF_ERROR_OBJECTS = 10;

        #region PERSISTOR_CONSTANTS
        //Constants for Log Persistors
        public const int FILE_LOG_PERSISTOR = 1;
        /// <summary>
        /// Together with FILE_LOG_PERSISTOR above, the codes are distinct powers of two (1, 2, 4),
        /// so a combination such as 1 | 4 = 5 names the file and network persistors without
        /// ambiguity.
        /// </summary>
        public const int CONSOLE_LOG_PERSISTOR = 2;
        public const int NETWORK_LOG_PERSISTOR = 4;

        #endregion
        #region FormatterConstants

        /// <summary>
        /// Timestamp with a literal T between date and time, fff for milliseconds and zzz for the
        /// UTC offset written as +hh:mm.
        /// </summary>
        public const String NETWORK_TIMEFORMAT = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";
        #endregion
    }
    public class Loglevel
    {
        /// <summary>
        /// Values rise from TRACE 0x01 to FATAL 0x20, and LogFilter passes a statement when its
        /// value is at least the filter level. At WARN (8) an ERROR (16) passes and an INFO (4) is
        /// dropped. The filter checks ALL (0) and NONE (0x3F = 63, all six level bits together)
        /// separately before that comparison.
        /// </summary>
        public enum LogLevel
        {
            ALL = 0x00,
            TRACE = 0x01,
            DEBUG = 0x02,
            INFO = 0x04,
            WARN = 0x08,
            ERROR = 0x10,
            FATAL = 0x20,
            NONE = 0x3F
        }

    }

    public enum TimeZonePreferences
    {
        /// <summary>
        /// LocalTime takes the implicit value 1.
        /// </summary>
        UTC=0,
        LocalTime
    }
}
