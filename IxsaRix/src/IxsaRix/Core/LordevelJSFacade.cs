/*
 * Public entry point that takes configuration and log statements as untyped dictionaries, converts
 * them through JSFacadeToCustomClassConverters and forwards them to the IxsaRixCore singleton.
 * Configuration, persistor, level and flush calls are static and apply process-wide. Only the log
 * methods belong to an instance, and they carry the logger name given at construction. Most
 * methods catch any exception and report its message with LoggerUtils.log, so a failed call
 * returns normally.
 */
using System;
using System.Collections.Generic;
using IxsaRix.Constants;
using IxsaRix.Core;
using IxsaRix.LogUtils;
using Logger.Core;
using Logger.LogUtils;

namespace IxsaRix.Core
{
    public class LordevelJSFacade
    {
        /// <summary>
        /// The starting value is NONE, and it is kept in step by LogFilter.
        /// </summary>
        public static int logLevel = (int)Loglevel.LogLevel.NONE;
        /// <summary>
        /// Stays null when the parameterless constructor is used, and that null is then passed on
        /// as the logger name.
        /// </summary>
        private string _loggerName;

        public LordevelJSFacade()
        {
        }

        public LordevelJSFacade(string loggerName)
        {
            _loggerName = loggerName;
        }

        /// <summary>
        /// Applies the configuration process-wide through the static setConfig, not only for this
        /// instance. setConfig reports its own failures and returns normally, so the success line
        /// below is written in either case.
        /// </summary>
        public LordevelJSFacade(string loggerName, Dictionary<object, object> loggerConfig)
        {
            try
            {
                _loggerName = loggerName;
                setConfig(loggerConfig);
                LoggerUtils.log("Logger object created successfully");
            }
            catch (Exception e)
            {
                LoggerUtils.log("Exception in creating logger: " + e.Message);
            }
        }

        /// <summary>
        /// Does nothing for a null dictionary. The logger settings are applied first, and only then
        /// each entry of the "persistors" list.
        /// </summary>
        public static void setConfig(Dictionary<object, object> loggerConfig)
        {
            try
            {
                if (loggerConfig != null)
                {
                    IxsaRixCore.setConfig(JSFacadeToCustomClassConverters.GetLoggerConfig(loggerConfig));
                    LoggerUtils.log("Logger Config Setting Done");

                    if (loggerConfig.ContainsKey("persistors"))
                    {
                        // The cast requires a List<object>. Any other value type throws
                        // InvalidCastException, which the outer catch logs, so no persistor gets
                        // applied.
                        var persistorDictionaryList = (List<Object>)loggerConfig["persistors"];
                        if (persistorDictionaryList != null)
                        {
                            foreach (var persistor in persistorDictionaryList)
                            {
                                // An element that is not a Dictionary<object, object> becomes null
                                // through "as" and is still passed on. Each persistor is applied
                                // on its own: a failure in one is logged inside
                                // setPersisterConfig, and the loop continues.
                                setPersisterConfig(persistor as Dictionary<object, object>);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtils.log("Exception in setting config " + e.Message);
            }
        }

        public static void setPersisterConfig(Dictionary<object, object> persisterConfig)
        {
            try
            {
                // The core runs LogPersisterUtils.ValidatePersister before updating the engine. If
                // validation throws, the engine is left as it was, and the success line is
                // skipped.
                IxsaRixCore.setPersisterConfig(JSFacadeToCustomClassConverters.GetPersistorConfig(persisterConfig));
                LoggerUtils.log("Persister Config Setting Done");
            }
            catch (Exception e)
            {
                LoggerUtils.log("Exception in setting persistor config: " + e.Message);
            }
        }

        public static void activatePersistors(int persistorType)
        {
            try
            {
                // The core forwards only codes that isValidActivationDeactivationCode accepts. A
                // rejected code is dropped with no log line; deactivation below follows the same
                // rule.
                IxsaRixCore.activatePersistor(persistorType);
            }
            catch (Exception e)
            {
                LoggerUtils.log("Exception in activating persistor " + e.Message);
            }
        }

        public static void deactivatePersistors(int persistorType)
        {
            try
            {
                IxsaRixCore.deactivatePersistor(persistorType);
            }
            catch (Exception e)
            {
                LoggerUtils.log("Exception in deactivating persistor " + e.Message);
            }
        }

        public static void setClaimsToken(string claimsToken)
        {
            // Null or empty tokens never reach the core, so the engine's token is left untouched.
            // This method has no catch, so an exception from the core reaches the caller.
            if (!string.IsNullOrEmpty(claimsToken))
            {
                IxsaRixCore.setClaimsToken(claimsToken);
            }
        }
        #region loglevel

        /// <summary>
        /// static method to set loglevel
        /// </summary>
        /// <param name="logLevel"></param>
        public static void setLogLevel(int logLevel)
        {
            try
            {
                // validateAndGet turns the integer into a LogLevel. If it throws, the level stays
                // unchanged and only the message is logged. The success line prints the raw
                // integer that was passed in.
                IxsaRixCore.setLogLevel(LogLevelUtils.validateAndGet(logLevel));
                LoggerUtils.log("LogLevel set to " + logLevel);
            }
            catch (Exception e)
            {
                LoggerUtils.log("Exception in setting log level " + e.Message);
            }
        }

        /// <summary>
        /// static method to get loglevel
        /// </summary>
        public static int getLogLevel()
        {
            // Returns the static field that LogFilter writes on construction and on every
            // SetLogLevel, without asking the engine. Its starting value is NONE (63).
            return logLevel;
        }
        #endregion

        /// <summary>
        /// to flush accumulated log statements
        /// </summary>
        public static void flush()
        {
            try
            {
                IxsaRixCore.flush();
            }
            catch (Exception e)
            {
                LoggerUtils.log("Exception in flushing: " + e.Message);
            }
        }

        #region LogLevel functions
        /// <summary>
        /// Method to log statments with TRACE level
        /// </summary>
        /// <param name="statement"></param>
        public void logTrace(Dictionary<object, object> statement)
        {
            try
            {
                updateDictionary(statement);
                // The core wraps the statement with TRACE and this instance's logger name. A
                // LoggerException is caught in the core's Log, so this catch reports any other
                // exception; the other level methods follow the same pattern.
                IxsaRixCore.logTrace(_loggerName, statement);
            }
            catch (Exception e)
            {
                LogPersistException(e);
            }
        }

        /// <summary>
        /// Method to Log on Warning level
        /// </summary>
        /// <param name="statement"></param>
        public void logWarning(Dictionary<object, object> statement)
        {
            try
            {
                updateDictionary(statement);
                IxsaRixCore.logWarning(_loggerName, statement);
            }
            catch (Exception e)
            {
                LogPersistException(e);
            }
        }

        /// <summary>
        /// Method to Log on error level
        /// </summary>
        /// <param name="statement"></param>
        public void logError(Dictionary<object, object> statement)
        {
            try
            {
                updateDictionary(statement);
                IxsaRixCore.logError(_loggerName, statement);
            }
            catch (Exception e)
            {
                LogPersistException(e);
            }
        }

        /// <summary>
        /// Method to log on fatal level
        /// </summary>
        /// <param name="statement"></param>
        public void logFatal(Dictionary<object, object> statement)
        {
            try
            {
                updateDictionary(statement);
                IxsaRixCore.logFatal(_loggerName, statement);
            }
            catch (Exception e)
            {
                LogPersistException(e);
            }
        }

        /// <summary>
        /// Method to log on debug level
        /// </summary>
        /// <param name="statement"></param>
        public void logDebug(Dictionary<object, object> statement)
        {
            try
            {
                updateDictionary(statement);
                IxsaRixCore.logDebug(_loggerName, statement);
            }
            catch (Exception e)
            {
                LogPersistException(e);
            }
        }

        /// <summary>
        /// Method to log on info level
        /// </summary>
        /// <param name="statement"></param>
        public void logInfo(Dictionary<object, object> statement)
        {
            try
            {
                updateDictionary(statement);
                IxsaRixCore.logInfo(_loggerName, statement);
            }
            catch (Exception e)
            {
                LogPersistException(e);
            }
        }
        #endregion LogLevel functions

        private static void updateDictionary(Dictionary<object, object> statement)
        {
            // Each log method calls this before the core sees the statement. The key is the same
            // string as LoggerConstants.LOG_FORMAT_THREAD_INFO.
            DictionaryUtils.AddOrUpdateDictionary(statement, "threadInfo", "JSThread");
        }
        #region private methods

        private static void LogPersistException(Exception ex)
        {
            // Only the exception message is written; the stack trace and inner exception are not
            // included.
            LoggerUtils.log("Error in persisiting: " + ex.Message);
        }
        #endregion
    }
}
