using System;
using System.Collections.Generic;
using IxsaRix.Constants;
using IxsaRix.exception;
using IxsaRix.Logstmt;
using IxsaRix.logger;
using IxsaRix.LogUtils;
using Logger.UserHelperClasses;
using IxsaRix.loggerengine;
using Logger.LogUtils;

namespace IxsaRix.Core
{
    /// <summary>
    /// IxsaRixCore - enclosing class for all functions
    /// @since 8.3.0.1
    /// </summary>
    internal sealed class IxsaRixCore
    {
        /// <summary>
        /// The single instance, created eagerly in the static constructor.
        /// </summary>
        private static IxsaRixCore ixsaRix;
        /// <summary>
        /// Logger Engine object
        /// </summary>
        internal LoggerEngine engine;

        /// <summary>
        /// Private static constructor to force creation of one instance
        /// </summary>
        /// @since 8.3.0.1
        static IxsaRixCore()
        {
            // The instance is built before the exception codes are initialized, so LoggerEngine's
            // constructor runs before that initialization.
            ixsaRix = new IxsaRixCore();
            LoggerExceptionCodes.initialize();
        }

        /// <summary>
        /// Private  constructor to come logger object for LogEngine
        /// @since 8.3.0.1
        /// </summary>
        private IxsaRixCore()
        {
            engine = new LoggerEngine();
        }

        /// <summary>
        /// Method to get instance of IxsaRixCore 
        /// </summary>
        /// <returns>instance</returns>
        /// @since 8.3.0.1
        internal static IxsaRixCore getInstance()
        {
            return ixsaRix;
        }
        #region logger config

        /// <summary>
        /// static method to set loggerconfig
        /// </summary>
        /// <param name="config"></param>
        internal static void setConfig(LoggerConfig config)
        {
            (IxsaRixCore.getInstance()).iSetConfig(config);
        }

        /// <summary>
        /// Every static entry point delegates to the single instance's private counterpart.
        /// </summary>
        internal static void setClaimsToken(string claimsToken)
        {
            (IxsaRixCore.getInstance()).isetClaimsToken(claimsToken);
        }

        private void isetClaimsToken(string claimsToken)
        {
            engine.setClaimsToken(claimsToken);
        }

        /// <summary>
        /// logger config setter
        /// </summary>
        /// <param name="config"></param>
        void iSetConfig(LoggerConfig config)
        {
            // Validation runs before the engine sees the config, so an invalid config is meant to
            // stop here.
            LoggerConfigUtils.isValidLoggerConfig(config);
            engine.SetLoggerConfig(config);
        }

        /// <summary>
        /// There are no callers in this class, so AppID and AppVersion are only set from elsewhere.
        /// Empty values keep the earlier globals.
        /// </summary>
        void iSetAppInfo(LoggerConfig config)
        {
            if (config != null)
            {
                if (!string.IsNullOrEmpty(config.AppID))
                {
                    LoggerGlobals.AppID = config.AppID;
                }
                if (!string.IsNullOrEmpty(config.AppVersion))
                {
                    LoggerGlobals.AppVersion = config.AppVersion;
                }
            }
        }

        /// <summary>
        /// Private method used by all logXXX(ESAPIs)<br/>
        /// creates library level LogStatment object and passes to LoggerEngine
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        /// @since 8.3.0.1
        void Log(string loggerName, Loglevel.LogLevel logLevel, Dictionary<object, object> statement)
        {
            // Only LoggerException is handled here. Other exceptions propagate up to the facade,
            // which logs them.
            try
            {
                LogStatement lstmt = new LogStatement(loggerName, logLevel, statement);
                engine.ProcessLogStatement(lstmt);
            }
            catch (LoggerException le)
            {
                LoggerUtils.handleException(le);
            }
        }
        #endregion
        #region LogLevel functions
        /// <summary>
        /// Static method to log statments with TRACE level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        internal static void logTrace(String loggerName, Dictionary<object, object> statement)
        {
            (IxsaRixCore.getInstance()).iLogTrace(loggerName, statement);
        }

        /// <summary>
        /// Function to log the log statement with LogStatment Object
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        void iLogTrace(String loggerName, Dictionary<object, object> statement)
        {
            Log(loggerName, Loglevel.LogLevel.TRACE, statement);
        }
        #endregion

        #region LogLevel functions
        /// <summary>
        /// Static method to Log on Warning level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        internal static void logWarning(String loggerName, Dictionary<object, object> statement)
        {
            (IxsaRixCore.getInstance()).iLogWarning(loggerName, statement);
        }

        /// <summary>
        /// Function to Log on Warning level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        void iLogWarning(String loggerName, Dictionary<object, object> statement)
        {
            Log(loggerName, Loglevel.LogLevel.WARN, statement);
        }

        /// <summary>
        /// Static method to Log on error level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        internal static void logError(String loggerName, Dictionary<object, object> statement)
        {
            (IxsaRixCore.getInstance()).iLogError(loggerName, statement);
        }

        /// <summary>
        /// Function to Log on error level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        void iLogError(String loggerName, Dictionary<object, object> statement)
        {
            Log(loggerName, Loglevel.LogLevel.ERROR, statement);
        }

        /// <summary>
        /// Static method to log on fatal level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        internal static void logFatal(String loggerName, Dictionary<object, object> statement)
        {
            (IxsaRixCore.getInstance()).iLogFatal(loggerName, statement);
        }

        /// <summary>
        /// Function to log on fatal level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        void iLogFatal(String loggerName, Dictionary<object, object> statement)
        {
            Log(loggerName, Loglevel.LogLevel.FATAL, statement);
        }

        /// <summary>
        /// Static method to log on debug level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        internal static void logDebug(String loggerName, Dictionary<object, object> statement)
        {
            (IxsaRixCore.getInstance()).iLogDebug(loggerName, statement);
        }

        /// <summary>
        /// Function to log on debug level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        void iLogDebug(String loggerName, Dictionary<object, object> statement)
        {
            Log(loggerName, Loglevel.LogLevel.DEBUG, statement);
        }

        /// <summary>
        /// Static method to log on info level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        internal static void logInfo(String loggerName, Dictionary<object, object> statement)
        {
            (IxsaRixCore.getInstance()).iLogInfo(loggerName, statement);
        }

        /// <summary>
        /// Function to log on info level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="statement"></param>
        void iLogInfo(String loggerName, Dictionary<object, object> statement)
        {
            Log(loggerName, Loglevel.LogLevel.INFO, statement);
        } 
        #endregion

        #region persisterConfig

        /// <summary>
        /// static method to set persisterconfig
        /// </summary>
        /// <param name="persisterConfig"></param>
        internal static void setPersisterConfig(IPersistor persisterConfig)
        {
            // The persister is validated before the singleton is reached.
            LogPersisterUtils.ValidatePersister(persisterConfig);
            (IxsaRixCore.getInstance()).iSetPersisterConfig(persisterConfig);
        }

        /// <summary>
        /// instance method to update persisterconfig
        /// </summary>
        /// <param name="persisterConfig"></param>
        void iSetPersisterConfig(IPersistor persisterConfig)
        {
            engine.SetPersisterConfig(persisterConfig);
        }
        #endregion

        #region Flush
        /// <summary>
        /// to flush log statements residing in buffers
        /// </summary>
        /// @since 8.3.0.1
        static internal void flush()
        {
            (IxsaRixCore.getInstance()).iFlush();
            
        }

        void iFlush()
        {
            engine.Flush();
        } 
        #endregion

        #region LogLevel functions
        /// <summary>
        /// logLevel setter
        /// </summary>
        /// <param name="logLevel"></param>
        internal static void setLogLevel(Loglevel.LogLevel logLevel)
        {
            (IxsaRixCore.getInstance()).iSetLogLevel(logLevel);
        }

        void iSetLogLevel(Loglevel.LogLevel logLevel)
        {
            engine.SetLogLevel(logLevel);
        }

        /// <summary>
        /// logLevel getter
        /// </summary>
        /// <returns>logLevel</returns>
        internal static int getLogLevel()
        {
            return (IxsaRixCore.getInstance()).iGetLogLevel();
        }

        internal int iGetLogLevel()
        {
            return engine.GetLogLevel();
        } 
        #endregion

        internal static void activatePersistor(int activatedPersistors)
        {
            // Invalid codes are ignored silently and never reach the engine.
            if (LogPersisterUtils.isValidActivationDeactivationCode(activatedPersistors))
            {
                (IxsaRixCore.getInstance()).iActivatePersistor(activatedPersistors);
            }
        }

        /// <summary>
        /// Codes are a bit mask of persistor types: FILE 1, CONSOLE 2, NETWORK 4. For example, 3
        /// means file plus console.
        /// </summary>
        void iActivatePersistor(int activatedPersistors)
        {
            engine.ActivatePersistor(activatedPersistors);
        }

        internal static void deactivatePersistor(int activatedPersistors)
        {
            if (LogPersisterUtils.isValidActivationDeactivationCode(activatedPersistors))
            {
                (IxsaRixCore.getInstance()).iDeactivatePersistor(activatedPersistors);
            }
        }

        void iDeactivatePersistor(int activatedPersistors)
        {
            engine.DeactivatePersistor(activatedPersistors);
        }
    }
}
