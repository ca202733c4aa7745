using IxsaRix.LogUtils;
using IxsaRix.Logstmt;
using IxsaRix.Constants;
using IxsaRix.exception;
using IxsaRix.logger;
using IxsaRix.persist;
using System;
using System.IO;
using System.Threading.Tasks;
using Logger.UserHelperClasses;

namespace IxsaRix.LogPersisters
{
    /// <summary>
    /// Writes formatted lines to files managed by LogRotator. The size and file-count limits come
    /// from the shared static config.
    /// </summary>
    class FileLogPersister : BaseLogPersister
    {
        private static IPersistor properties;
        private LogRotator logRotator;
        /// <summary>
        /// The lock is static, so every instance shares it. It keeps writes and rotator
        /// reconfiguration from running at the same time.
        /// </summary>
        private static object logRotatorLock = new object();

        internal FileLogPersister() : base()
        {
            lock (logRotatorLock)
            {
                logRotator = new LogRotator(getMaxNumberOfLogFiles(), getMaxFileSize());
            }
        }

        /// <summary>
        /// Runs on a background task and returns without waiting, so the new limits apply to writes
        /// only after the task finishes. The first config is stored; later ones are merged into it
        /// through UpdateConfig. The config and the rotator change under one lock, so no update is
        /// lost or read half done.
        /// </summary>
        internal static void updateConfig(IPersistor newPersistorConfig, FileLogPersister fileLogPersistor)
        {
            Task.Run(() =>
            {
                lock (logRotatorLock)
                {
                    if (properties == null)
                    {
                        properties = newPersistorConfig;
                    }
                    else
                    {
                        properties.UpdateConfig(newPersistorConfig);
                    }
                    if (fileLogPersistor != null)
                    {
                        fileLogPersistor.logRotator.updateLogRotator(fileLogPersistor.getMaxNumberOfLogFiles(), fileLogPersistor.getMaxFileSize());
                    }
                }
            });
        }

        override internal String format(LogStatement rawStatement)
        {
            try
            {
                return LogFormatterUtils.formatString(rawStatement, false);
            }
            catch (LoggerException le)
            {
                throw new LogFormatException(le, false);
            }
        }

        /// <summary>
        /// The rotate check runs after each write while the lock is still held, so the next write
        /// always goes to the file the rotator has settled on.
        /// </summary>
        override internal void persist(String formattedString)
        {
            lock (logRotatorLock) //This is to ensure that log rotation is completed before further log writing
            {

                try
                {
                    StreamWriter writer = logRotator.getFileWriter();
                    writer.WriteLine(formattedString);
                    writer.Flush();
                    logRotator.rotateLogFile();
                }
                catch (Exception le) when (le is LoggerException || le is IOException)
                {
                    // The IO error, from the rotator or from a failed write or flush, is wrapped with
                    // shouldExit false, so a failed line is reported and the following statements
                    // are still tried.
                    throw new LogPersistException(new LoggerException(LoggerExceptionCodes.FILE_LOG_PERSISTER_IO_EXCEPTION, le.Message, le), false);
                }
            }
        }

        /// <summary>
        /// With no config, or no value set, the limit is 10 files.
        /// </summary>
        internal int getMaxNumberOfLogFiles()
        {
            // The cast throws InvalidCastException if the stored config is not a
            // FilePersistorConfig.
            FilePersistorConfig props = (FilePersistorConfig)properties;

            if (props == null || !(props.MaxNumberOfLogFiles.HasValue))
            {
                return 10;
            }
            else
            {
                return (int)props.MaxNumberOfLogFiles;
            }
        }

        /// <summary>
        /// With no config, or no value set, the limit is 10240, in whatever size unit LogRotator
        /// uses.
        /// </summary>
        internal int getMaxFileSize()
        {
            FilePersistorConfig props = (FilePersistorConfig)properties;
            
            if (props == null || !(props.MaxFileSize.HasValue))
            {
                return LoggerConstants.DEFAULT_LOGFILE_SIZE_BYTES;
            }
            else
            {
                return (int)props.MaxFileSize;
            }
        }
    }
}
