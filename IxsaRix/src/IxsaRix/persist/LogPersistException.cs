/*
 * Persist failure carrying a shouldExit flag. When false, BaseLogPersister reports it and moves on
 * to the next statement; when true, it rethrows and the rest of the batch is skipped.
 */
using IxsaRix.logger;

namespace IxsaRix.persist
{
    public class LogPersistException : LoggerException
    {
        private bool ShouldExit;

        public LogPersistException() : base()
        {
            ShouldExit = false;
        }

        public LogPersistException(int code, string extraContext, System.Exception cause, bool shouldExit) : base(code, extraContext, cause)
        {
            ShouldExit = shouldExit;
        }

        /// <summary>
        /// Copies the code and extra context from e and uses e's own InnerException as the cause,
        /// so e itself is not in the chain.
        /// </summary>
        public LogPersistException(LoggerException e, bool shouldExit) : base(e.getCode(), e.getExtraContext(), e.InnerException)
        {
            ShouldExit = shouldExit;
        }

        public bool shouldExit()
        {
            return ShouldExit;
        }
    }
}
