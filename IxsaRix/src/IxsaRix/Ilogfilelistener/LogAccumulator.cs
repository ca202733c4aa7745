using System;
using IxsaRix.Constants;
using IxsaRix.exception;
using IxsaRix.logger;
using IxsaRix.LogPersisters;
using IxsaRix.Logstmt;
using IxsaRix.LogUtils;
using Logger.UserHelperClasses;
using System.Collections.Generic;

namespace IxsaRix.Ilogfilelistener
{
    /// <summary>
    /// Receives the statements that passed the filter, buffers them, and hands a copy of the batch
    /// to every listener once the byte or count limit is reached, or when Flush is called.
    /// </summary>
    internal class LogAccumulator : ILogFilterListener
    {
        int numberOfStatements = 0;
        int bytesLimit;
        int statementsLimit;
        /// <summary>
        /// This is a running sum of statement string lengths, so it counts characters rather than
        /// encoded bytes.
        /// </summary>
        int sizeOfAllStatements = 0;
        List<LogStatement> logStatements = new List<LogStatement>();
        /// <summary>
        /// Guards the batch and its counters; a lock object of its own, since the batch list is
        /// replaced at each flush.
        /// </summary>
        private readonly object statementsLock = new object();
       private List<ILogAccumulatorListener> listeners = new List<ILogAccumulatorListener>();

        internal LogAccumulator(LoggerConfig config)
        {
            UpdateConfig(config);
        }

        public void UnfilteredStatement(LogStatement statement)
        {
            // The statement is buffered, and a flush may run, before the per-statement listeners
            // are notified.
            Accumulate(statement);
            try
            {
                // The first listener that throws stops the loop, so later listeners miss this
                // statement. The lock keeps subscriptions from changing the list meanwhile.
                lock (listeners)
                {
                    foreach (ILogAccumulatorListener listener in listeners)
                    {
                        listener.ReceivedStatement(statement);
                    }
                }
            }catch (Exception le)
            {
                LogUtils.LoggerUtils.throwLoggerException(LoggerExceptionCodes.PERSIST_ERROR,
                    "Exception in persisting in accumulator: "+le.Message);
            }
        }

        /// <summary>
        /// Dropped statements are ignored on purpose.
        /// </summary>
        public void FilteredStatement(LogStatement statement)
        {
        }

        internal void SubscribeListeners(List<ILogAccumulatorListener> logAccumulatorListeners)
        {
            foreach (ILogAccumulatorListener listener in logAccumulatorListeners)
            {
                lock (listeners)
                {
                    // The lock and the Contains check make subscribing idempotent.
                    if (!listeners.Contains(listener))
                    {
                        listeners.Add(listener);
                    }
                }
            }
        }

        internal void UnsubscribeListeners(List<ILogAccumulatorListener> logAccumulatorListeners)
        {
            foreach (ILogAccumulatorListener listener in logAccumulatorListeners)
            {
                lock (listeners)
                {
                    if (listeners.Contains(listener))
                    {
                        listeners.Remove(listener);
                    }
                }
            }
        }

        internal void UnsubscribeAll()
        {
            lock (listeners)
            {
                listeners.Clear();
            }
        }

        internal void UpdateConfig(LoggerConfig config)
        {
            if (config != null)
            {
                // Values missing from the config keep their previous values. On first construction
                // that means zero, and a zero limit makes every statement flush immediately.
                if (config.BytesLimit.HasValue)
                {
                    bytesLimit = config.BytesLimit.Value;
                }
                if (config.StatementsLimit.HasValue)
                {
                    statementsLimit = config.StatementsLimit.Value;
                }
            }
        }

        internal void Flush()
        {
            // This lock is re-entered from Accumulate, which already holds it. Monitor locks are
            // reentrant, so this does not deadlock.
            lock (statementsLock)
            {
                if (logStatements.Count == 0)
                {
                    return;
                }
                // The batch is raised before the reset so listeners see the full batch.
                RaiseFlushEvent(logStatements);
                ResetAccumulatedState();
            }
        }

        private void RaiseFlushEvent(List<LogStatement> context)
        {
            lock (listeners)
            {
                foreach (ILogAccumulatorListener listener in listeners)
                {
                    try
                    {
                        // Each listener gets its own copy, so one listener changing the list does
                        // not affect the others.
                        listener.FlushEventReceived(new List<LogStatement>(context));
                    }catch (Exception le)
                    {
                        // An exception from one listener is handled here, so the other listeners
                        // still get the batch and the reset still happens.
                        LoggerUtils.handleException(new LoggerException(LoggerExceptionCodes.PERSIST_ERROR,
                            "Exception in persisting in accumulator: " + le.Message));
                    }
                }
            }
        }

        /// <summary>
        /// method process the logged statement and flushes based on <br/>
        /// configured buffer size and no. of statements and this also calls iFlushNotification() to notify the flush event
        /// that is generated.<br/>
        /// @since 8.3.0.1
        /// </summary>
        private void Accumulate(LogStatement statement)
        {
            lock (statementsLock)
            {
                logStatements.Add(statement);
                numberOfStatements++;
                // This throws if the statement text is null. The filter drops those statements
                // before they get here.
                sizeOfAllStatements = sizeOfAllStatements + statement.getLogStatement().Length;
                if (IsLimitReached())
                {
                    Flush();
                }
            }
        }

        /// <summary>
        /// Method to reset accumulated state.
        /// </summary>
        /// @since 8.3.0.1
        private void ResetAccumulatedState()
        {
            logStatements = new List<LogStatement>();
            numberOfStatements = 0;
            sizeOfAllStatements = 0;
        }

        /// <summary>
        /// Method to check if buffer size limit is reached or not.
        /// </summary>
        /// @since 8.3.0.1
        private bool IsBytesLimitReached()
        {
            // The check is >=, so with the default 5120 a statement that brings the total to
            // exactly 5120 triggers a flush.
            return sizeOfAllStatements>=bytesLimit;
        }

        /// <summary>
        /// Method to check if statements count limit is reached or not.
        /// </summary>
        /// @since 8.3.0.1
        private bool IsStatementsCountLimitReached()
        {
            // The check is >=, so with the default limit of 20 the 20th statement triggers the
            // flush.
            return numberOfStatements>= statementsLimit;
        }

        private bool IsLimitReached()
        {
            return IsBytesLimitReached() || IsStatementsCountLimitReached();
        }
    }
}
