/*
 * Wires the logger pipeline and applies configuration to it. The constructor subscribes a
 * LogAccumulator to a LogFilter, so statements passed to ProcessLogStatement go through the filter
 * and on to the accumulator. Persisters become the accumulator's listeners through
 * ActivatePersistor. SetLoggerConfig pushes a new config into the accumulator, the global format
 * and app settings, the filter's log level and the active persister set, in that order. Persister
 * configs go to PersisterFactory, and the shared persister instances are subscribed or
 * unsubscribed by bit-flag code.
 */
using IxsaRix.exception;
using IxsaRix.Ilogfilelistener;
using IxsaRix.Logfilter;
using IxsaRix.LogPersisters;
using IxsaRix.Logstmt;
using IxsaRix.logger;
using IxsaRix.NetworkPersistor;
using IxsaRix.PersistentFactory;
using Logger.LogUtils;
using IxsaRix.LogUtils;
using static IxsaRix.Constants.Loglevel;
using System;
using System.Collections.Generic;
using Logger.UserHelperClasses;

namespace IxsaRix.loggerengine
{
    class LoggerEngine
    {
        /// <summary>
        /// Default config used to build the accumulator and filter. SetLoggerConfig replaces this
        /// field, but the filter is then told only the new log level.
        /// </summary>
        private LoggerConfig config = new LoggerConfig();
        private LogFilter logFilter;
        private LogAccumulator logAccumulator;
        internal LoggerEngine()
        {
            logAccumulator = new LogAccumulator(config);
            logFilter = new LogFilter(config);
            logFilter.SubscribeLogFilterListener(logAccumulator);
        }

        internal void SetLoggerConfig(LoggerConfig config)
        {
            // Unless OverrideConfig is true, the whole config is ignored, and so is a null one.
            if (config != null && config.OverrideConfig == true)
            {
                iSetLoggerConfig(config);
            }
        }

        private void iSetLoggerConfig(LoggerConfig config)
        {
            this.config = config;
            // An exception thrown by an earlier step stops the later ones; ActivatePersistors runs
            // last and catches its own errors.
            logAccumulator.UpdateConfig(config);
            SetFormatConfig(config);
            SetAppInfoConfig(config);
            SetLogLevel(config);
            ActivatePersistors(config);
        }

        private void SetAppInfoConfig(LoggerConfig config)
        {
            if (config == null)
                return;

            // Null or empty values leave the existing global unchanged, so a partial config
            // overrides only what it sets.
            if (!String.IsNullOrEmpty(config.AppID))
                LoggerGlobals.AppID = config.AppID;

            if (!String.IsNullOrEmpty(config.AppVersion))
                LoggerGlobals.AppVersion = config.AppVersion;

            if (!String.IsNullOrEmpty(config.SessionID))
                LoggerGlobals.SessionId = config.SessionID;
        }

        private void SetFormatConfig(LoggerConfig config)
        { 
            if (config == null)
                return;

            // Only a set value replaces the global; an unset one keeps the current setting.
            if (config.TimeZone != null)
            {
                LoggerGlobals.TimeZone = config.TimeZone.Value;
            }
            if (config.TimeFormat != null)
            {
                LoggerGlobals.TimeFormat = config.TimeFormat;
            }
        }

        private void SetLogLevel(LoggerConfig config)
        {
            if (config != null)
            {
                if (config.LoggerLevel != null)
                {
                    SetLogLevel(config.LoggerLevel);
                }                
            }
        }

        internal void setClaimsToken(String claimsToken)
        {
            NetworkPersistorUtils.ClaimsToken = claimsToken;
        }

        internal void ActivatePersistors(LoggerConfig config)
        {
            try
            {
                if(config != null)
                {
                    if(config.ActivatedPersistorList != null)
                    {
                        // Only adds: persisters already active but missing from this code stay
                        // subscribed.
                        ActivatePersistor((int)config.ActivatedPersistorList);
                    }
                }
            }
            catch (LoggerException le)
            {
                // LoggerExceptions are reported; any other exception is dropped without a report,
                // so this step never throws out of SetLoggerConfig.
                LoggerUtils.handleException(le);
            }
            catch (Exception)
            {

            }
        }
        internal void ProcessLogStatement(LogStatement statement)
        {
            if (logFilter == null)
                throw new LoggerException(LoggerExceptionCodes.LOGFILTER_NOT_INITIALIZED, "[LoggerEngine][processLogStatement]");
            
            logFilter.ProcessLogStatement(statement);
        }

        private void SubscribePersistor(List<ILogAccumulatorListener> persisters)
        {
            logAccumulator.SubscribeListeners(persisters);
        }

        private void UnsubscribePersistor(List<ILogAccumulatorListener> persisters)
        {
            logAccumulator.UnsubscribeListeners(persisters);
        }

        internal void SetPersisterConfig(IPersistor persisterConfig)
        {
            LoggerUtils.log("IxsaRix", "Adding Persister in LoggerEngine");
            // If no accumulator exists, this goes through LoggerUtils.throwLoggerException. The
            // config then goes straight to PersisterFactory, which applies file configs in the
            // background.
            CheckLogAccumulator("Add Persister Called before Setting LogAccumulator");
            PersisterFactory.updatePersistorConfig(persisterConfig);
        }

        internal void Flush()
        {
            CheckLogAccumulator("Flush Called before Setting LogAccumulator");
            logAccumulator.Flush();
        }

        internal void SetLogLevel(LogLevel? logLevel)
        {
            if (logLevel != null)
            {
                logFilter.SetLogLevel((LogLevel)logLevel);
            }
        }

        private void CheckLogAccumulator(String errorMsg)
        {
            if (logAccumulator == null)
            {
                LoggerUtils.throwLoggerException(LoggerExceptionCodes.LOGACCUMULATOR_NOT_INITIALIZED, errorMsg);
            }
        }

        internal int GetLogLevel()
        {
            return logFilter.GetLogLevel();
        }

        internal void ActivatePersistor(int persistorType)
        {
            // Subscribes the shared persister instances whose bits are set in persistorType.
            SubscribePersistor(PersisterFactory.activatePersistor(persistorType));
        }

        internal void DeactivatePersistor(int persistorType)
        {
            // Unsubscribes the same shared instances, so deactivating with the code used for
            // activation removes them.
            UnsubscribePersistor(PersisterFactory.deactivatePersistor(persistorType));
        }
    }
}
