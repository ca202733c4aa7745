/*
 * An exception that adds an exit flag, read through shouldExit(), to LoggerException's code,
 * context and cause; the parameterless constructor leaves the flag false.
 */
using System;
using IxsaRix.logger;

namespace IxsaRix
{
    public class LogFormatException : LoggerException
    {
        private bool ShouldExit;

        public LogFormatException()
        {
            ShouldExit = false;
        }
        public LogFormatException(int code, String extraContext, Exception cause, bool shouldExit) : base(code, extraContext, cause)
        {
             ShouldExit = shouldExit;
            
        }

        /// <summary>
        /// Takes the given exception's inner exception as the cause, not the given exception
        /// itself.
        /// </summary>
        public LogFormatException(LoggerException e, bool shouldExit) : base(e.getCode(), e.getExtraContext(), e.InnerException)
        {
            ShouldExit = shouldExit;
        }

        public bool shouldExit()
        {
            return ShouldExit;
        }
    }

}
