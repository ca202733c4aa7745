using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IxsaRix.Logstmt;
using IxsaRix.exception;
using IxsaRix.logger;
using Windows.Storage;

namespace IxsaRix.LogUtils
{
    /// <summary>
    /// Keeps at most queueSize log files in app-local storage, starting a new file once the current
    /// one reaches maxFileSize bytes.
    /// </summary>
    class LogRotator
    {
        LinkedList<StorageFile> logfilesGeneratedTillNow;
        private int queueSize;
        private int maxFileSize;
        private String logFileNamePrefix = "LordevelLogs";
        private String logsDumpLocation = "IxsaRix";
        StorageFolder localFolder = Windows.Storage.ApplicationData.Current.LocalFolder;

        private StorageFile lastLogfile;

        private StreamWriter lastLogFileWriter;
        private Stream stream = null;

        internal LogRotator(int maxNumberOfLogFiles, int maxLogFileSize)
        {
            updateLogRotator(maxNumberOfLogFiles, maxLogFileSize);
        }

        /// <summary>
        /// Rebuilds state from the files on disk, so it can be called again later to apply new
        /// limits.
        /// </summary>
        internal void updateLogRotator(int maxNumberOfLogFiles, int maxLogFileSize)
        {
            logfilesGeneratedTillNow = new LinkedList<StorageFile>();
            queueSize = maxNumberOfLogFiles;
            maxFileSize = maxLogFileSize;
            // Async storage calls are blocked on with .Result; calling this from the UI thread can
            // deadlock.
            localFolder = Windows.Storage.ApplicationData.Current.LocalFolder.CreateFolderAsync(getLogDumpLocation(), Windows.Storage.CreationCollisionOption.OpenIfExists).AsTask().Result;
            List<StorageFile> tempList = new List<StorageFile>();
            var fileList = localFolder.GetFilesAsync().AsTask().Result;
            foreach (StorageFile file in fileList)
            {
                // Only files named like "LordevelLogs*.log" are counted, whatever the case.
                if ((file.DisplayName.ToLower().StartsWith(logFileNamePrefix.ToLower())) && (file.FileType.ToLower().EndsWith(".log")))
                    {
                    tempList.Add(file);
                }
            }
            if (tempList.Count > 0)
            {
                StorageFile[] logfileArray = tempList.ToArray();
                // Names embed the time day first (dd-MM-yy HH.mm.ss...), so they are ordered by age
                // on the year, month and day, then on the rest.
                Array.Sort(logfileArray, (arg0, arg1) => String.CompareOrdinal(getAgeKey(arg0), getAgeKey(arg1)));
                foreach (StorageFile file in logfileArray)
                {
                    logfilesGeneratedTillNow.AddLast(file);
                }
                // Files are trimmed to below queueSize, leaving room for the file about to be
                // written; deletes are not awaited.
                while (logfilesGeneratedTillNow.Count >= queueSize)
                {
                    StorageFile FirstFile = logfilesGeneratedTillNow.First.Value;
                    logfilesGeneratedTillNow.RemoveFirst();
                    FirstFile.DeleteAsync();
                }
            }

            // The old writer is closed before the target file changes so the stream is not left
            // open.
            closeFileWriter(); //if any previous steam is opened, close it.
            if (logfilesGeneratedTillNow.Count == 0)
            {
                lastLogfile = getNewLogFile();
            }
            else
            {
                // The file written on is the current file, and enters the history only when it is
                // rotated.
                lastLogfile = logfilesGeneratedTillNow.Last();
                logfilesGeneratedTillNow.RemoveLast();
            }
            lastLogFileWriter = getFileWriter();
        }

        /// <summary>
        /// The time in a log file's name with its date turned to yy-MM-dd.
        /// </summary>
        private String getAgeKey(StorageFile file)
        {
            String time = file.DisplayName.Substring(logFileNamePrefix.Length);
            return time.Length < 8 ? time : time.Substring(6, 2) + time.Substring(3, 2) + time.Substring(0, 2) + time.Substring(8);
        }

        private StorageFile getNewLogFile()
        {
            // The time to the tick keeps names in creation order, also for files made within one
            // millisecond; a file of the same name keeps it, and the new one gets a number after it.
            var fileName = this.logFileNamePrefix + DateTime.Now.ToString("dd-MM-yy HH.mm.ss.fffffff") + ".log";
           return localFolder.CreateFileAsync(fileName, Windows.Storage.CreationCollisionOption.GenerateUniqueName).AsTask().Result;
        }


        internal void rotateLogFile()
        {
            // Rotation is checked on demand, so a file can grow past maxFileSize by whatever was
            // written since the last check.
            if (lastLogfile.GetBasicPropertiesAsync().AsTask().Result.Size >= (ulong)(this.maxFileSize))
            {
                // The full file enters the history before a new one is created, and the oldest
                // file is removed once the count reaches queueSize.
                logfilesGeneratedTillNow.AddLast(lastLogfile);
                closeFileWriter(); // close existing file steam, if any.
                lastLogfile = getNewLogFile();
                lastLogFileWriter = getFileWriter(); //create new file stream, when iorotation happens.
                if (logfilesGeneratedTillNow.Count >= queueSize)
                {
                    StorageFile FirstFile = logfilesGeneratedTillNow.First.Value;
                    logfilesGeneratedTillNow.RemoveFirst();
                    FirstFile.DeleteAsync();
                }
            }
        }

        internal StorageFile getCurrentLogFile()
        {
            return this.lastLogfile;
        }

        internal String getLogDumpLocation()
        {
            return logsDumpLocation;
        }

        /// <summary>
        /// Reuses the open writer; each call seeks to the end so new writes append.
        /// </summary>
        internal StreamWriter getFileWriter()
        {
            if (lastLogFileWriter != null)
            {
                this.stream.Seek(0, SeekOrigin.End);
                return lastLogFileWriter;
            }
            else
            {
                try
                {
                    var logFile = getCurrentLogFile();
                    this.stream = logFile.OpenStreamForWriteAsync().Result;
                    lastLogFileWriter = new StreamWriter(this.stream);
                    this.stream.Seek(0, SeekOrigin.End);
                }
                catch (Exception e)
                {
                    throw new LoggerException(LoggerExceptionCodes.FILE_LOG_PERSISTER_FILE_PATH_EXCEPTION, e.Message, e.InnerException);
                }
                return lastLogFileWriter;
            }
        }

        /// <summary>
        /// The writer is flushed before disposal so buffered lines reach the file.
        /// </summary>
        internal void closeFileWriter()
        {
            try
            {
                if (lastLogFileWriter != null)
                {
                    lastLogFileWriter.Flush();
                    lastLogFileWriter.Dispose();
                    lastLogFileWriter = null;
                }
                if (this.stream != null)
                {
                    this.stream.Dispose();
                    this.stream = null;
                }
            }
            catch (IOException e)
            {
                throw new LoggerException(LoggerExceptionCodes.FILE_LOG_PERSISTER_WRITER_CLOSE_EXCEPTION, e.Message, e.InnerException);
            }
        }
    }
}
