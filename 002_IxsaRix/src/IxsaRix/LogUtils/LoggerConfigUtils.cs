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
        /// A limit below 1 is cleared to null, meaning no limit, and the error is logged rather
        /// than thrown.
        /// </summary>
        private static void checkStatementsCount(LoggerConfig accumulatorConfig)
        {
            try
            {
                if (accumulatorConfig.StatementsLimit != null && accumulatorConfig.StatementsLimit < 1)
                {
                    accumulatorConfig.StatementsLimit = null;
                    // StatementsLimit was already set to null, so the message shows an empty
                    // value.
                    LoggerUtils.throwLoggerException(LoggerExceptionCodes.INVALID_STATEMENTSCOUNT_VALUE, "Value " + accumulatorConfig.StatementsLimit + " Not Supported");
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
                if (accumulatorConfig.BytesLimit != null && accumulatorConfig.BytesLimit < 100)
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
