/*
 * Base for persisters that write log statements on a background thread. Batches arrive through the
 * ILogAccumulatorListener callbacks and are put on a PersisterQueue. A long-running task started
 * in the constructor takes them off one batch at a time and calls format and then persist for each
 * statement; subclasses override both. Dispose stops that task: it marks the queue complete, waits
 * for the loop to drain what is left, then disposes the queue and sets it to null. After that,
 * enqueueing fails with a null reference that the callbacks report.
 */
using IxsaRix.LogUtils;
using IxsaRix.Logstmt;
using IxsaRix.exception;
using IxsaRix.logger;
using IxsaRix.persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxsaRix.LogPersisters
{
    abstract class BaseLogPersister:ILogAccumulatorListener, IDisposable
    {
        protected PersisterQueue queue;
        protected BaseLogPersister logPersistor;
        private System.Threading.Tasks.Task continuousRunningTask;//creating a separate task to continuously dequeue from queue until queue is disposed
        internal BaseLogPersister()
        {
            queue = new PersisterQueue();
            // A long-running task gets a thread of its own, so the loop does not hold a pool thread.
            continuousRunningTask = new Task(new Action(run), TaskCreationOptions.LongRunning);
            continuousRunningTask.Start();
        }

        internal Boolean isInstanceCreated()
        {
            return (logPersistor == null);
        }

        public virtual void FlushEventReceived(List<LogStatement> context)
        {
            try
            {
                // A NullReferenceException here means Dispose has already set queue to null; it is
                // reported, not thrown back to the caller.
                queue.enqueue(context);
            }
            catch (NullReferenceException nre)
            {
                LoggerUtils.handleException(nre);
            }
        }

        public virtual void ReceivedStatement(LogStatement statement)
        {
            
        }

        internal void run()
        {
            try
            {
                List<LogStatement> logStatements = null;
                // IsCompleted turns true only after CompleteAdding and once the queue is empty, so
                // batches still queued at Dispose are written before the loop ends.
                while (!(queue.IsCompleted))
                {
                    try
                    {
                        // Take blocks while the queue is empty; if CompleteAdding is called during
                        // that wait, it throws InvalidOperationException, which ends the loop
                        // below.
                        logStatements = queue.dequeue();
                        formatAndPersist(logStatements);
                    }
                    catch (LoggerException e)
                    {
                        // An exception rethrown by formatAndPersistStatement lands here, such as a
                        // LogPersistException with shouldExit true. It is reported, the rest of
                        // that batch is skipped, and the loop goes on with the next batch.
                        LoggerUtils.handleException(e);
                    }
                    catch (InvalidOperationException)
                    {
                        //we have called CompleteAdding so no need to throw another exception
                        break;
                    }
                    catch (Exception)
                    {
                        LoggerUtils.log("Persister Queue Dequeue Interrupted");
                        break;
                    }
                }
            }
            catch (NullReferenceException npe)
            {
                // Reached when queue is already null as the loop condition is read.
                LoggerUtils.handleException(new LogPersistException(LoggerExceptionCodes.PERSISTER_IS_DISPOSED, "Persister is disposed", npe, false));
            }
            catch (Exception e)
            {
                LoggerUtils.handleException(e);
            }

        }

        /// <summary>
        /// Statements are handled in list order; a LoggerException leaves the loop, so later
        /// statements in the same batch are not written.
        /// </summary>
        internal virtual void formatAndPersist(List<LogStatement> logStatements)
        {
            foreach (LogStatement logStatement in logStatements)
            {
                try
                {
                    formatAndPersistStatement(logStatement);                    
                }
                catch (LoggerException le)
                {
                    throw le;
                }
            }
        }

        /// <summary>
        /// Errors whose shouldExit is false are reported and swallowed here, so the caller moves on
        /// to the next statement; those with shouldExit true are rethrown by the handlers below.
        /// </summary>
        internal virtual void formatAndPersistStatement(LogStatement rawStatement)
        {            
            try
            {
                String formattedStmt = format(rawStatement);
                persist(formattedStmt);
            }
            catch (LogFormatException lfe)
            {
                handleLogFormatException(lfe);
            }
            catch (LogPersistException lpe)
            {
                handleLogPersistException(lpe);
            }            
        }

        /// <summary>
        /// The base version yields an empty string; subclasses override format and persist as a
        /// pair.
        /// </summary>
        internal virtual String format(LogStatement rawStatement)
        {
            return "";
        }

        internal virtual void persist(String formattedString)
        {
            //To Be Overriden by subclass
        }

        private void handleLogFormatException(LogFormatException logFormatException)
        {
            if (logFormatException.shouldExit())
            {
                throw logFormatException;
            }
            else
            {
                LoggerUtils.handleException(logFormatException);
            }
        }

        private void handleLogPersistException(LogPersistException logPersistException)
        {
            if (logPersistException.shouldExit())
            {
                throw logPersistException;
            }
            else
            {
                LoggerUtils.handleException(logPersistException);
            }
        }

        /// <summary>
        /// CompleteAdding must come before Wait so that a Take blocked on an empty queue wakes and
        /// the loop ends; waiting first would block forever.
        /// </summary>
        public void Dispose()
        {
            queue.CompleteAdding();
            continuousRunningTask.Wait();
            queue.Dispose();
            queue = null;
        }
    }
}
