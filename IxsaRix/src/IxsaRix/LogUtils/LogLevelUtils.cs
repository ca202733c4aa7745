/*
 * Maps an integer to the LogLevel member with that numeric value; getLogLevel scans the members
 * and returns null when none matches, and validateAndGet turns that null into a LoggerException.
 */
using System;
using IxsaRix.exception;
using IxsaRix.logger;
using static IxsaRix.Constants.Loglevel;

namespace IxsaRix.LogUtils
{
    class LogLevelUtils
    {
        internal static LogLevel?  getLogLevel(int logLevelValue)
        {
            Array logvalues = Enum.GetValues(typeof(LogLevel));
            foreach(LogLevel logvalue in logvalues)
            {
                if((int)logvalue == logLevelValue)
                {
                    return logvalue;
                }
            }
            return null;
        }

        internal static LogLevel validateAndGet(int logLevelValue)
        {
            LogLevel? logLevel = getLogLevel(logLevelValue);
            if (logLevel == null)
            {
                // For example, 99 with no matching member throws with the context "LogLevel 99
                // NotValid".
                throw new LoggerException(LoggerExceptionCodes.INVALID_LOGLEVEL_VALUE, "LogLevel " + logLevelValue + " NotValid", null);
            }
            return (LogLevel)logLevel;
        }
    }
}
