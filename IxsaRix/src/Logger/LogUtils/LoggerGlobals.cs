/*
 * Holds process-wide application details and formatting settings in static fields, with no
 * locking, for any code in the assembly to read or replace. Time zone starts as UTC. Time format
 * starts as day-month-year followed by hours, minutes, seconds and milliseconds separated by dots.
 */
using System;
using IxsaRix.Constants;

namespace Logger.LogUtils
{
    class LoggerGlobals
    {
        private static String appId = null;
        private static String appVersion = null;
        private static String sessionId = null;
        /// <summary>
        /// Non-nullable, unlike LoggerConfig.TimeZone, so this value always holds a zone, UTC until
        /// replaced.
        /// </summary>
        private static TimeZonePreferences timeZone = TimeZonePreferences.UTC;
        /// <summary>
        /// A .NET custom date format string: HH is a 24-hour clock, and fff is milliseconds.
        /// </summary>
        private static String timeFormat = "dd-MM-yyyy HH.mm.ss.fff";
        internal static String AppID
        {
            get
            {
                return appId;
            }
            set
            {
                appId = value;
            }

        }

        internal static String AppVersion
        {
            get
            {
                return appVersion;
            }
            set
            {
                appVersion = value;
            }

        }

        internal static String SessionId
        {
            get
            {
                return sessionId;
            }
            set
            {
                sessionId = value;
            }
        }

        internal static TimeZonePreferences TimeZone
        {
            get
            {
                return timeZone;
            }
            set
            {
                timeZone = value;
            }
        }

        internal static String TimeFormat
        {
            get
            {
                return timeFormat;
            }
            set
            {
                timeFormat = value;
            }
        }

    }
}
