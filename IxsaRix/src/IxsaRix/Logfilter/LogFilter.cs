using System;
using System.Collections.Generic;
using IxsaRix.Constants;
using IxsaRix.Logstmt;
using IxsaRix.Ilogfilelistener;
using IxsaRix.logger;
using IxsaRix.LogUtils;
using Logger.UserHelperClasses;
using IxsaRix.Core;

namespace IxsaRix.Logfilter
{
    /// <summary>
    /// <para>
    /// Log Filter class of Logger framework
    /// </para>
    /// 
    /// @since 8.3.0.1
    /// </summary>
    class LogFilter
    {
        /// <summary>
        /// Current log level
        /// </summary>
        private int logLevel;
        /// <summary>
        /// List of filter listners
        /// </summary>
        List<ILogFilterListener> filterlisteners;

        /// <summary>
        /// Constructor
        /// </summary>
        internal LogFilter()
        {
            // Starts at NONE so nothing passes until a level is set, either from the config or
            // through SetLogLevel.
            logLevel = (int)Loglevel.LogLevel.NONE;
            // Mirrors the level into the facade's static field, because
            // LordevelJSFacade.getLogLevel reads that field and does not ask the engine.
            LordevelJSFacade.logLevel = logLevel;
            filterlisteners = new List<ILogFilterListener>();
        }

        /// <summary>
        /// Constructor with initial Config
        /// </summary>
        /// <param name="config">initial config</param>
        /// @since 8.3.0.1
        internal LogFilter(LoggerConfig config) : this()
        {
            // A null config, or one without a level, leaves the filter at NONE.
            if (config != null)
            {
                if (config.LoggerLevel.HasValue)
                {
                    SetLogLevel(config.LoggerLevel.Value);
                }
            }
        }

        /// <summary>
        /// Function to Subscribe Filtered Event
        /// </summary>
        /// <param name="logFilterListener">listener to subscribe</param>
        /// @since 8.3.0.1
        internal void SubscribeLogFilterListener(ILogFilterListener logFilterListener)
        {
            // Duplicates are not checked, so a listener added twice receives every statement
            // twice.
            filterlisteners.Add(logFilterListener);
        }

        /// <summary>
        /// Function to Unsubscribe from Filter Event
        /// </summary>
        /// <param name="logFilterListener">listener to unsubscribe</param>
        /// @since 8.3.0.1
        internal void UnsubscribeLogFilterListener(ILogFilterListener logFilterListener)
        {
            filterlisteners.Remove(logFilterListener);
        }

        /// <summary>
        /// The argument is ignored and every listener is removed.
        /// </summary>
        internal void UnsubscribeAll(ILogFilterListener logFilterListener)
        {
            filterlisteners.Clear();
        }

        /// <summary>
        /// Set Log Level
        /// </summary>
        /// <param name="logLevel">LogLevel</param>
        internal void SetLogLevel(Loglevel.LogLevel logLevel)
        {
            this.logLevel = (int)logLevel;
            // Keep this in step with the constructor so the facade's copy never drifts from the
            // filter's level.
            LordevelJSFacade.logLevel = this.logLevel;
        }

        /// <summary>
        /// Get current Log level
        /// </summary>
        /// <returns></returns> Log Level
        /// @since 8.3.0.1
        internal int GetLogLevel()
        {
            return logLevel;
        }

        /// <summary>
        /// Process given log statement and fires filter event based on log level
        /// </summary>
        /// <param name="logStatement">log statement to process</param>
        /// @since 8.3.0.1
        internal void ProcessLogStatement(LogStatement statement)
        {
           // A true result means the statement passes and goes to UnfilteredStatement; a false
           // result means it is filtered out and goes to FilteredStatement.
           if(shouldProcess(statement))
            {
                foreach (ILogFilterListener filterListener in filterlisteners)
                {
                    filterListener.UnfilteredStatement(statement);
                }
            }else
            {
                foreach (ILogFilterListener filterListener in filterlisteners)
                {
                    filterListener.FilteredStatement(statement);
                }
            }
        }

        /// <summary>
        /// check whether log filter should process log statement
        /// </summary>
        /// <param name="statement">log statement</param>
        /// <returns> boolean true=should process</returns>
        /// @since 8.3.0.1
        bool ShouldProcessStatement(LogStatement statement)
        {
            // Null statements and statements with null text are always dropped, which keeps the
            // accumulator from reading Length on null.
            if (statement == null)
            {
                return false;
            }
            if (statement.getLogStatement() == null)
            {
                return false;
            }
            // NONE is 0x3F and ALL is 0; both are checked before the numeric comparison. FATAL
            // (0x20) is below 0x3F, so without this check NONE would pass nothing anyway, but the
            // early return makes it explicit.
            if (logLevel == (int)Loglevel.LogLevel.NONE)
            {
                return false;
            }
            if (logLevel == (int)Loglevel.LogLevel.ALL)
            {
                return true;
            }
            // A statement passes when its level value is at least the set level. For example, with
            // WARN (8) set, ERROR (16) passes and INFO (4) is dropped.
            if ((int)statement.getLogLevel() >= logLevel)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check and ignore Logstmt if Logstmt loglevel is greater than LoggerFilter loglevel
        /// </summary>
        /// <param name="statement">LogStatement</param>
        bool shouldProcess(LogStatement statement)
        {
            try
            {

                return ShouldProcessStatement(statement);
            }
            catch (Exception e)
            {
                // Only the inner exception is logged, which is often null, and then the exception
                // is rethrown to the caller.
                LoggerUtils.log(LoggerConstants.TAG, "[logFilter][shouldAccumulate][Exception] " + e.InnerException);
                throw e;
            }
        }
    }
}
