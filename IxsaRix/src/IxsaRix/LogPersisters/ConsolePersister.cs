/*
 * Persister that formats each statement with LogFormatterUtils and writes it through
 * LoggerUtils.log, on the base background task. It takes statements one at a time through
 * ReceivedStatement and ignores flushed batches.
 */
using IxsaRix.LogUtils;
using IxsaRix.Logstmt;
using IxsaRix.logger;
using IxsaRix.persist;
using System;
using System.Collections.Generic;
using Logger.UserHelperClasses;

namespace IxsaRix.LogPersisters
{
    class ConsolePersister : BaseLogPersister
    {
        protected static IPersistor properties; 

        internal ConsolePersister():base()
        {

        }
        internal static void updateConfig(IPersistor newPersistorConfig)
        {
        }
        internal override string format(LogStatement rawStatement)
        {
            try
            {
                return LogFormatterUtils.formatString(rawStatement, false);
            }
            catch(LoggerException le)
            {
                // Wrapped with shouldExit false, so a statement that cannot be formatted is
                // reported and the next one is still written.
                throw new LogFormatException(le, false);
            }
        }
        internal override void persist(string formattedString)
        {
            LoggerUtils.log(formattedString);
        }
        /// <summary>
        /// Overridden empty so that flushed batches are not written a second time. Statements come
        /// in only through ReceivedStatement.
        /// </summary>
        public override void FlushEventReceived(List<LogStatement> context)
        {

        }

        public override void ReceivedStatement(LogStatement statement)
        {
            try
            {
                List<LogStatement> logStatementsList = new List<LogStatement>();
                logStatementsList.Add(statement);
                // Each statement becomes its own one-element batch, so a rethrown error can only
                // skip that statement, not later ones.
                queue.enqueue(logStatementsList);
            }
            catch (NullReferenceException nre)
            {
                LoggerUtils.handleException(nre);
            }
        }
    }
}
