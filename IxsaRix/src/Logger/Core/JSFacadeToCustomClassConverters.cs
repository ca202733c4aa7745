/*
 * Turns loosely typed dictionaries with Object keys and values into typed logger settings.
 * GetLoggerConfig starts from a fresh LoggerConfig and fills it from the optional sections
 * appInfo, OverrideConfig, accumulatorConfig, logFilterConfig, formatterConfig and
 * activatedPersistorList. Malformed scalar values are logged and skipped, so the defaults stay in
 * place. A section of the wrong type throws at its cast. GetPersistorConfig reads a persistor
 * entry's "type", hands file and network entries to their builders, and reports other types
 * through LoggerUtils.throwLoggerException.
 */
using System;
using System.Collections.Generic;
using IxsaRix.logger;
using IxsaRix.exception;
using Logger.UserHelperClasses;
using Logger.LogUtils;
using Logger.LogPersisters;
using IxsaRix.LogUtils;
using IxsaRix.Constants;

namespace Logger.Core
{
    /// <summary>
    /// Holds only static methods and keeps no state, so calls can be made in any order.
    /// </summary>
    class JSFacadeToCustomClassConverters
    {
        /// <summary>
        /// Each section is read on its own, so an absent key leaves the LoggerConfig default in
        /// place: OverrideConfig true, the two limits from LoggerConstants, the rest null. A null
        /// config skips all parsing and returns those defaults.
        /// </summary>
        internal static LoggerConfig GetLoggerConfig(Dictionary<Object, Object> config)
        {
            LoggerConfig castConfig = new LoggerConfig();
            if (config == null)
            {
                return castConfig;
            }

            //duplicate properties
            if (config.ContainsKey("appInfo"))
            {
                // A section value that isn't a Dictionary<Object, Object> throws
                // InvalidCastException. A null or empty section is skipped.
                Dictionary<Object, Object> appInfoConfig = (Dictionary<Object, Object>)config["appInfo"];
                if (appInfoConfig != null && appInfoConfig.Count > 0)
                {
                    if (appInfoConfig.ContainsKey("appID"))
                    {
                        // The (String) cast throws InvalidCastException for a non-string value
                        // such as a number. A null or empty string leaves AppID null, as if the
                        // key were absent.
                        String appID = (String)appInfoConfig["appID"];
                        if (!String.IsNullOrEmpty(appID))
                        {
                            castConfig.AppID = appID;
                        }
                    }
                    if (appInfoConfig.ContainsKey("appVersion"))
                    {
                        String appVersion = (String)appInfoConfig["appVersion"];
                        if (!String.IsNullOrEmpty(appVersion))
                        {
                            castConfig.AppVersion = appVersion;
                        }
                    }
                    if (appInfoConfig.ContainsKey("sessionID"))
                    {
                        String sessionID = (String)appInfoConfig["sessionID"];
                        if (!String.IsNullOrEmpty(sessionID))
                        {
                            castConfig.SessionID = sessionID;
                        }
                    }
                }
            }

            //override flag
            if (config.ContainsKey("OverrideConfig"))
            {
                Object overrideFlag = config["OverrideConfig"];
                // Both IsBool and setBool parse the value's ToString text, so true, "False" or "
                // TRUE " are accepted regardless of case. Any other text keeps the default of true
                // and is only logged.
                if (CustomClassTypeConvertor.IsBool(overrideFlag))
                {
                    castConfig.OverrideConfig = CustomClassTypeConvertor.setBool(overrideFlag);
                }
                else
                {
                    LoggerUtils.log("Invalid Override config: " + overrideFlag);
                }
            }
            //accumulator config
            if (config.ContainsKey("accumulatorConfig"))
            {
                Dictionary<Object, Object> logAccumulatorConfig = (Dictionary<Object, Object>)config["accumulatorConfig"];
                if (logAccumulatorConfig != null && logAccumulatorConfig.Count > 0)
                {
                    if (logAccumulatorConfig.ContainsKey("bytesLimit"))
                    {
                        Object bytesLimit = logAccumulatorConfig["bytesLimit"];
                        if (bytesLimit != null)
                        {
                            // getInteger parses the ToString text: a boxed 4096 or "4096" gives
                            // 4096, while "4k" or 4.5 gives null, which is only logged. Zero and
                            // negative numbers are accepted, because no range is checked here.
                            Nullable<int> byteLimit = CustomClassTypeConvertor.getInteger(bytesLimit);
                            if (byteLimit == null)
                            {
                                LoggerUtils.log("Invalid bytes limit: " + bytesLimit);
                            }
                            else
                            {
                                castConfig.BytesLimit = byteLimit.Value;
                            }
                        }
                    }
                    if (logAccumulatorConfig.ContainsKey("statementsLimit"))
                    {
                        Object statementsLimit = logAccumulatorConfig["statementsLimit"];
                        if (statementsLimit != null)
                        {
                            Nullable<int> stmtlimit = CustomClassTypeConvertor.getInteger(statementsLimit);
                            if (stmtlimit == null)
                            {
                                LoggerUtils.log("Invalid statements limit: " + statementsLimit);
                            }
                            else
                            {
                                castConfig.StatementsLimit = stmtlimit.Value;
                            }
                        }
                    }
                }
            }
            //log filter config
            if (config.ContainsKey("logFilterConfig"))
            {
                Dictionary<Object, Object> logFilterConfig = (Dictionary<Object, Object>)config["logFilterConfig"];
                // Unlike the other sections, an empty dictionary needs no separate test here,
                // because it simply lacks logLevel.
                if (logFilterConfig != null && logFilterConfig.ContainsKey("logLevel"))
                {
                    Object logLevelObj = logFilterConfig["logLevel"];
                    if (logLevelObj != null)
                    {
                        Nullable<int> logLevel = CustomClassTypeConvertor.getInteger(logLevelObj);
                        if (logLevel == null)
                        {
                            LoggerUtils.log("Invalid log level: " + logLevelObj);
                        }
                        else
                        {
                            try
                            {
                                // validateAndGet turns the integer into a log level. If it throws
                                // a LoggerException, the exception goes to handleException and
                                // LoggerLevel stays null. On success, the log line shows the raw
                                // value, such as 2.
                                castConfig.LoggerLevel = LogLevelUtils.validateAndGet(logLevel.Value);
                                LoggerUtils.log("LogLevel set  to " + logLevelObj);
                            }
                            catch (LoggerException ex)
                            {
                                LoggerUtils.handleException(ex);
                            }
                        }
                    }
                }
            }
            //log formatter
            if (config.ContainsKey("formatterConfig"))
            {
                Dictionary<Object, Object> logFormatterConfig = (Dictionary<Object, Object>)config["formatterConfig"];
                if (logFormatterConfig != null && logFormatterConfig.Count > 0)
                {
                    if (logFormatterConfig.ContainsKey("timeFormat"))
                    {
                        // Same rule as the appInfo strings: a non-string throws at the cast, and
                        // null or empty leaves TimeFormat null.
                        String timeFormat = (String)logFormatterConfig["timeFormat"];
                        if (!String.IsNullOrEmpty(timeFormat))
                        {
                            castConfig.TimeFormat = timeFormat;
                        }
                    }
                    if (logFormatterConfig.ContainsKey("timeZone"))
                    {
                        String timezone = (String)logFormatterConfig["timeZone"];
                        if (!String.IsNullOrEmpty(timezone))
                        {
                            // A zone name that isn't recognised comes back from
                            // GetTimeZoneFromString as null, so TimeZone ends null, just as when
                            // the key is absent.
                            castConfig.TimeZone = GetTimeZoneFromString(timezone);
                        }
                    }
                }
            }

            if (config.ContainsKey("activatedPersistorList"))
            {
                // Unboxing requires a boxed int exactly. A boxed long, a double or the string "3"
                // throws InvalidCastException, and a null value throws NullReferenceException. No
                // bit-range check is made here.
                castConfig.ActivatedPersistorList = (int)config["activatedPersistorList"];
            }

            return castConfig;
        }

        /// <summary>
        /// Expects a raw entry with a "type" key and an optional "properties" dictionary. File and
        /// network types get a new config object, while the console type gets null.
        /// </summary>
        internal static IPersistor GetPersistorConfig(Dictionary<Object, Object> persistorConfig)
        {
            if (persistorConfig == null)
            {
                // A null config and a missing type are reported with different exception codes.
                LoggerUtils.throwLoggerException(LoggerExceptionCodes.INAVLID_PERSISTER_TYPE, "Persister config is empty");
            }

            if (!persistorConfig.ContainsKey("type"))
            {
   
                LoggerUtils.throwLoggerException(LoggerExceptionCodes.INAVLID_PERSISTER_CONFIG, "Type is not present");
            }

            
            // A type that won't parse, or is null, is logged and stays at -1. That matches no case
            // and reaches the unsupported-type report below.
            int type = -1;
            // The type is parsed from its ToString text, so a boxed number and the same number
            // written as a string select the same persistor.
            if (!int.TryParse(persistorConfig["type"]?.ToString(), out type))
            {
                LoggerUtils.log("Type does not exist. Invalid persistor config");
            }

            

            // A matching case returns at once. Any other value leaves the switch and falls through
            // to the unsupported-type report.
            switch(type)
            {
                // The console type matches ConsolePersistorConfig, and no config object is
                // returned for it.
                case LoggerConstants.CONSOLE_LOG_PERSISTOR:
                    return null;
                case LoggerConstants.FILE_LOG_PERSISTOR:
                    return GetFilePersistorConfig(persistorConfig);
                case LoggerConstants.NETWORK_LOG_PERSISTOR:
                    return GetNetworkPersistor(persistorConfig);
            }
            
            
            LoggerUtils.throwLoggerException(LoggerExceptionCodes.INAVLID_PERSISTER_TYPE, "Persister Type " + type  + " Not Supported");

            // C# requires a value on every path, and throwLoggerException is an ordinary call, so
            // this return keeps the method well-formed. It runs only if that call returns.
            return null;
        }

        /// <summary>
        /// Without a non-empty "properties" dictionary, this returns a FilePersistorConfig with no
        /// entries, whose getters read null. No range is checked here;
        /// LogPersisterUtils.validateFileConfig later clears values below the minimums.
        /// </summary>
        private static IPersistor GetFilePersistorConfig(Dictionary<Object, Object> persistorConfig)
        {
            FilePersistorConfig fileConfig = new FilePersistorConfig();
            if (persistorConfig != null && persistorConfig.Count > 0 && persistorConfig.ContainsKey("properties"))
            {
                // A properties value that isn't a Dictionary<Object, Object> throws
                // InvalidCastException.
                Dictionary<Object, Object> persistorProperties = (Dictionary<Object, Object>)persistorConfig["properties"];
                if (persistorProperties != null && persistorProperties.Count > 0)
                {
                    if (persistorProperties.ContainsKey("maxFileSize"))
                    {
                        Object maxFileSizeObj = persistorProperties["maxFileSize"];
                        if (maxFileSizeObj != null)
                        {
                            Nullable<int> maxFileSize = CustomClassTypeConvertor.getInteger(maxFileSizeObj);
                            if (maxFileSize == null)
                            {
                                LoggerUtils.log("Invalid Max File Size: " + maxFileSizeObj);
                            }
                            else
                            {
                                // Assigning a Nullable<int> that holds a value stores it in the
                                // property bag as a boxed int, which the MaxFileSize getter
                                // unboxes again.
                                fileConfig.MaxFileSize = maxFileSize;
                            }
                        }
                    }
                    if (persistorProperties.ContainsKey("maxNumberOfLogFiles"))
                    {
                        Object maxNumberOfFilesObj = persistorProperties["maxNumberOfLogFiles"];
                        if (maxNumberOfFilesObj != null)
                        {
                            Nullable<int> maxNumberOfFiles = CustomClassTypeConvertor.getInteger(maxNumberOfFilesObj);
                            if (maxNumberOfFiles == null)
                            {
                                LoggerUtils.log("Invalid Max number of files: " + maxNumberOfFilesObj);
                            }
                            else
                            {
                                fileConfig.MaxNumberOfLogFiles = maxNumberOfFiles;
                            }
                        }
                    }
                }
            }
            return fileConfig;
        }

        /// <summary>
        /// Mirrors GetFilePersistorConfig for the "URL" and "maxBufferSize" properties. Missing
        /// properties leave the returned config empty, and its getters read null.
        /// </summary>
        private static IPersistor GetNetworkPersistor(Dictionary<Object, Object> persistorConfig)
        {
            NetworkPersistorConfig networkConfig = new NetworkPersistorConfig();
            if (persistorConfig != null && persistorConfig.Count > 0 && persistorConfig.ContainsKey("properties"))
            {
                Dictionary<Object, Object> persistorProperties = (Dictionary<Object, Object>)persistorConfig["properties"];
                if (persistorProperties != null && persistorProperties.Count > 0)
                {
                    if (persistorProperties.ContainsKey("URL"))
                    {
                        // A null URL is stored as null, and a non-string value throws
                        // InvalidCastException. The URL's form isn't checked.
                        networkConfig.Url = (String)persistorProperties["URL"];
                    }
                    if (persistorProperties.ContainsKey("maxBufferSize"))
                    {
                        Object bufferSizeObj = persistorProperties["maxBufferSize"];
                        if (bufferSizeObj != null)
                        {
                            Nullable<int> bufferSize = CustomClassTypeConvertor.getInteger(bufferSizeObj);
                            if (bufferSize == null)
                            {
                                LoggerUtils.log("Invalid buffer size: " + bufferSizeObj);
                            }
                            else
                            {
                                // Any parsed integer is stored, including zero or a negative
                                // number. LogPersisterUtils.validateNetworkConfig clears values
                                // below 1.
                                networkConfig.BufferSize = bufferSize;
                            }
                        }
                    }
                }
            }
            return networkConfig;
        }

        /// <summary>
        /// Compares against the enum names with a case-sensitive substring test, UTC first.
        /// "Etc/UTC" gives UTC, "LocalTime" gives LocalTime, and "utc" gives null plus a log line.
        /// A string containing both names resolves to UTC. The caller passes only non-empty
        /// strings.
        /// </summary>
        private static TimeZonePreferences? GetTimeZoneFromString(String timeZoneStr)
        {
            TimeZonePreferences? timezone = null;
            if (timeZoneStr.Contains(TimeZonePreferences.UTC.ToString()))
            {
                timezone = TimeZonePreferences.UTC;
            }
            else if (timeZoneStr.Contains(TimeZonePreferences.LocalTime.ToString()))
            {
                timezone = TimeZonePreferences.LocalTime;
            }
            else
            {
                LoggerUtils.log("Invalid TimeZone " + timeZoneStr);
            }
            return timezone;
        }
    }
}
