/*
 * Builds one log line from a LogStatement. formatString picks the timestamp format and time zone
 * from LoggerGlobals, converts the statement's date and passes the stamp to getFormattedString.
 * getFormattedString joins bracketed fields from the statement and LoggerGlobals, then appends the
 * message. getFormattedValue brackets each field and drops null parts, which is how the zone name
 * disappears from ISO stamps.
 */
using System;
using IxsaRix.Constants;
using IxsaRix.exception;
using IxsaRix.Logstmt;
using IxsaRix.logger;
using Logger.LogUtils;

namespace IxsaRix.LogUtils
{
    class LogFormatterUtils
    {       
        /// <summary>
        /// ignoreConfig selects an ISO-style stamp with offset and no zone name; otherwise the
        /// configured time format is used with the zone name appended.
        /// </summary>
        internal static String formatString(LogStatement statement, bool ignoreConfig)
        {
            TimeZonePreferences timeZonePref = LoggerGlobals.TimeZone;
            String timeStampFormat = LoggerGlobals.TimeFormat;
            String timeZone = "";

            if (ignoreConfig)
            {
                timeStampFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";
            }

            DateTime date = statement.GetDate();
            // Any preference other than UTC or LocalTime throws before anything is formatted.
            switch (timeZonePref)
            {
                case TimeZonePreferences.UTC:
                    date = date.ToUniversalTime();
                    timeZone = timeZone + "UTC";
                    break;
                case TimeZonePreferences.LocalTime:
                    date = date.ToLocalTime();
                    // The daylight name only while daylight saving is in effect.
                    timeZone = timeZone + (TimeZoneInfo.Local.IsDaylightSavingTime(date) ? TimeZoneInfo.Local.DaylightName : TimeZoneInfo.Local.StandardName);
                    break;
                default:
                    throw new LoggerException(LoggerExceptionCodes.INVALID_TIMEZONE_PREFERENCE, "Unsupported TimeZonePreference");

            }            
            String dateString = date.ToString(timeStampFormat);
            if (ignoreConfig)
            {
                // A null zone is skipped by getFormattedValue, so the stamp stands alone in its
                // brackets, as "[<stamp>]" rather than "[<stamp> UTC]".
                timeZone = null;
            }
            return getFormattedString(statement, dateString, timeZone);
        }


        internal static String getFormattedString(LogStatement statement, String dateString, String timeZone)
        {
            String formattedStr = "";
            // Field order is logger name, app id and version, stamp and zone, level name, session,
            // thread, device id, device model, file, class, method and line number; the message
            // follows the last bracket with no separator.
            formattedStr = formattedStr + getFormattedValue(statement.getLoggerName())+ getFormattedValue(LoggerGlobals.AppID, LoggerGlobals.AppVersion)
            + getFormattedValue(dateString, timeZone) + getFormattedValue(statement.getLogLevel().ToString()) + getFormattedValue(LoggerGlobals.SessionId)
            + getFormattedValue(statement.getThreadID()) + getFormattedValue(statement.getDeviceID()) + getFormattedValue(statement.getDeviceModel())
            + getFormattedValue(statement.getFileName()) + getFormattedValue(statement.getClassName()) + getFormattedValue(statement.getMethodName())
            + getFormattedValue(statement.getLineNo()) + statement.getLogStatement();
            return formattedStr;
        }

        /// <summary>
        /// Spaces separate only the values that were added: ("a", null, "b") gives "[a b]", and all
        /// nulls give "[]".
        /// </summary>
        private static String getFormattedValue(params String[] values)
        {
            String str = "[";
            foreach (String value in values)
            {
                if (value != null)
                {
                    if (str != "[")
                    {
                        str += " ";
                    }
                    str += value;
                }
            }
            str += "]";
            return str;
        }
    }
}
