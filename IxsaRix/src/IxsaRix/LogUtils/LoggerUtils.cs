/*
 * Console-side error handling for the logger. The handleException overloads and
 * handleInterruptedException reduce exceptions to text and pass it to log, which writes to
 * standard output under the "IxsaRix" tag. throwLoggerException builds and throws LoggerExceptions
 * for callers that catch them and hand them back here.
 */
using System;
using IxsaRix.Constants;
using static IxsaRix.Constants.Loglevel;
using IxsaRix.Logstmt;
using IxsaRix.exception;
using IxsaRix.logger;
using System.Collections.Generic;
using System.Linq;

namespace IxsaRix.LogUtils
{
    class LoggerUtils
    {
        /// <summary>
        /// A null callback falls back to the one-argument overload; otherwise any exception raised
        /// here is logged, using its inner exception when there is one.
        /// </summary>
        internal static void handleException(LoggerException e, Object errorCallback)
        {
            if (errorCallback == null)
            {
                handleException(e);
                return;
            }
            try{
                log("IxsaRix", e.getMessage(true));
                errorCallback.ToString();
            }catch(Exception exception){
                log("IxsaRix", (exception.InnerException ?? exception).ToString());
            }
        }

        internal static void handleException(LoggerException e)
        {
            log("IxsaRix", e.getMessage(true));
        }

        internal static void handleException(Exception e)
        {
            log("IxsaRix", e.Message);
        }

        /// <summary>
        /// Both log overloads write the line to standard output, the tag before the text.
        /// </summary>
        internal static void log(String message)
        {
            try{
                // Output errors are swallowed, so logging never throws to its caller.
                Console.WriteLine(message);
            }
            catch (Exception)
            {
            }
        }
        internal static void log(String tag, String str)
        {
            try{
                Console.WriteLine(tag + " " + str);
            }
            catch (Exception)
            {
            }
        }
        

        internal static void handleInterruptedException(Exception e)
        {

            LoggerUtils.handleException(new LoggerException(LoggerExceptionCodes.THREAD_INTERRUPTED_EXCEPTION, (e.InnerException ?? e).ToString()));
        }

        internal static void throwLoggerException(int errorCode, String extraContext)
        {
            // A new empty Exception is passed as the cause, so the cause is not null.
            throw new LoggerException(errorCode, extraContext, new Exception());
        }

        internal static void throwLoggerException(Exception e, int errorCode, String extraContext)
        {
            throw new LoggerException(errorCode, extraContext, e);
        }

        internal static void validateAndPrintToConsole(Dictionary<Object, Object> context, bool shouldPrintToConsole, string tagStr)
        {
            if (shouldPrintToConsole)
            {
                // The context needs a List<LogStatement> under "logStatements" with at least one
                // entry; with three statements and tag "T" it prints "IxsaRix T <first>" and
                // "IxsaRix T <third>Total 3".
                List<LogStatement> statements = (List<LogStatement>)context["logStatements"];
                var totalStatementsCount = statements.Count;
                log("IxsaRix", tagStr + " " + statements.ElementAt(0).getLogStatement());
                log("IxsaRix", tagStr + " " + statements.ElementAt(totalStatementsCount - 1).getLogStatement() + "Total " + totalStatementsCount);
            }
        }
    }
}
