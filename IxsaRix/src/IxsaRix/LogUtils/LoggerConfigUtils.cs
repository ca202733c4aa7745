using IxsaRix.Constants;
using IxsaRix.exception;
using IxsaRix.LogUtils;
using IxsaRix.logger;
using Logger.UserHelperClasses;

namespace IxsaRix.LogUtils
{
    class LoggerConfigUtils
    {
        internal static void isValidLoggerConfig(LoggerConfig loggerConfig)
        {
            checkAccumulatorConfig(loggerConfig);
        }

        private static void checkAccumulatorConfig(LoggerConfig loggerConfig)
        {
            checkBytesLimit(loggerConfig);
            checkStatementsCount(loggerConfig);
        }

        /// <summary>
        /// A limit below 1 is cleared to null, meaning no limit, and the error is logged with the
        /// refused value rather than thrown.
        /// </summary>
        private static void checkStatementsCount(LoggerConfig accumulatorConfig)
        {
            try
            {
                if (accumulatorConfig.StatementsLimit != null && accumulatorConfig.StatementsLimit < LoggerConstants.MIN_LOG_ACCUMULATOR_STATEMENTS)
                {
                    int? refusedStatementsLimit = accumulatorConfig.StatementsLimit;
                    accumulatorConfig.StatementsLimit = null;
                    LoggerUtils.throwLoggerException(LoggerExceptionCodes.INVALID_STATEMENTSCOUNT_VALUE, "Value " + refusedStatementsLimit + " Not Supported");
                }
            }
            catch (LoggerException e)
            {
                LoggerUtils.handleException(e);
            }
        }

        /// <summary>
        /// Byte limits under 100 are cleared to null and reported with the bytes-limit error code
        /// and the refused value.
        /// </summary>
        private static void checkBytesLimit(LoggerConfig accumulatorConfig)
        {
            try
            {
                if (accumulatorConfig.BytesLimit != null && accumulatorConfig.BytesLimit < LoggerConstants.MIN_LOG_ACCUMULATOR_BYTESLIMIT)
                {
                    int? refusedBytesLimit = accumulatorConfig.BytesLimit;
                    accumulatorConfig.BytesLimit = null;
                    LoggerUtils.throwLoggerException(LoggerExceptionCodes.INVALID_BYTESLIMIT_VALUE, "Value " + refusedBytesLimit + " Not Supported");
                }
            }
            catch (LoggerException e)
            {
                LoggerUtils.handleException(e);
            }
        }
    }
}
