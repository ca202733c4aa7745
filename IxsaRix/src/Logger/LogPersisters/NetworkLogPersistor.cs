/*
 * Sends batches of log statements over the network as one newline-joined string per batch, through
 * NetworkService's asynchronous send. A failed payload comes back in the callback and is queued in
 * the Archiver, and a flag is set. The next successful send clears the flag and resends every
 * queued payload. The network settings live in a static shared by all instances, and updateConfig
 * copies the URL and buffer size into NetworkPersistorUtils.
 */
using System.Collections.Generic;
using Logger.UserHelperClasses;
using IxsaRix.LogPersisters;
using IxsaRix.Logstmt;
using IxsaRix.LogUtils;
using IxsaRix.NetworkPersistor;

namespace Logger.LogPersisters
{
    class NetworkLogPersistor : BaseLogPersister, ILogAccumulatorListener
    {
        /// <summary>
        /// Static, so every instance and every updateConfig call share one settings object.
        /// </summary>
        protected static NetworkPersistorConfig properties;

        /// <summary>
        /// Volatile because the send callbacks set and clear it, and they may run on other threads
        /// than the one that created the persistor.
        /// </summary>
        private volatile bool failedLogsAvailable;

        private iNetworkService networkService;

        internal NetworkLogPersistor()
        {
            failedLogsAvailable = false;
            networkService = NetworkService.getInstance();
        }

        /// <summary>
        /// The first call adopts the passed object itself. Later calls merge its keys into the
        /// stored one, so a key missing from a new config keeps its earlier value.
        /// </summary>
        internal static void updateConfig(IPersistor newPersistorConfig)
        {
            if(properties == null)
            {
                properties = newPersistorConfig as NetworkPersistorConfig;
            }
            else
            {
                properties.UpdateConfig(newPersistorConfig);
            }
            // The buffer size is copied only when set. A null BufferSize, such as one cleared by
            // validation, leaves NetworkPersistorUtils.MaxBufferSize at its previous value.
            NetworkPersistorUtils.URL = properties.Url;
            if (properties.BufferSize != null)
            {
                NetworkPersistorUtils.MaxBufferSize = (int)properties.BufferSize;
            }
        }

        internal override string format(LogStatement rawStatement)
        {
            try
            {
                return LogFormatterUtils.formatString(rawStatement, true);
            }
            catch (IxsaRix.logger.LoggerException ex)
            {
                // Formatting failures are rethrown as LogFormatException, so one bad statement
                // ends formatAndPersist before anything is sent.
                throw new IxsaRix.LogFormatException(ex, false);
            }
        }

        internal override void persist(string formattedString)
        {
            sendChunk(formattedString);
        }

        internal override void formatAndPersist(List<LogStatement> logStatements)
        {
            string logStringToBePersisted = "";
            foreach (LogStatement rawStatement in logStatements)
            {
                string formattedString = format(rawStatement);
                // Each formatted statement is followed by a newline, so statements "a" and "b"
                // become the payload "a\nb\n".
                logStringToBePersisted = logStringToBePersisted + formattedString + "\n";
            }

            // An empty batch produces an empty string, and nothing is sent.
            if (logStringToBePersisted.Length != 0)
            {
                persist(logStringToBePersisted);
            }
        }

        private void sendChunk(string payload)
        {
            // The callback gets back the same payload, which is what makes a failed chunk
            // available for queuing.
            networkService.SendAsync(payload, networkCallback);
        }

        private void enqueueFailedLogsAndSetFlag(string payload)
        {
            Archiver.getInstance().Enqueue(payload);
            failedLogsAvailable = true;
        }

        private void populateFailedLogsIntoQueue()
        {
            // Dequeues until the Archiver returns null. Each resend gets the same callback, so a
            // payload that fails again is re-queued and sets the flag.
            while (true)
            {
                string failedLog = Archiver.getInstance().Dequeue();
                if (failedLog == null)
                {
                    break;
                }
                sendChunk(failedLog);
            }
        }

        private void networkCallback(bool success, string payload)
        {
            if (success)
            {
                if (failedLogsAvailable)
                {
                    // Cleared before the drain, so a resend that fails meanwhile sets it again.
                    failedLogsAvailable = false;
                    populateFailedLogsIntoQueue();
                }
            }
            else
            {
                // On failure, the payload goes to the Archiver and waits for the next successful
                // send.
                enqueueFailedLogsAndSetFlag(payload);
            }
        }
    }
}
