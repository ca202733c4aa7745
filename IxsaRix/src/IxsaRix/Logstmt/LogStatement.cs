/*
 * Log record built from a key-value dictionary. The constructor stamps the local time, stores the
 * level, and copies the required message and any optional context entries into string fields.
 * Device id and model are read once in the static constructor and shared by all instances. Values
 * are read with ToString, so any object type may be passed, and the data is exposed only through
 * getters.
 */
using static IxsaRix.Constants.Loglevel;
using IxsaRix.exception;
using IxsaRix.logger;
using System;
using System.Collections.Generic;
using Windows.Security.ExchangeActiveSyncProvisioning;

namespace IxsaRix.Logstmt
{
    class LogStatement
    {
        /// <summary>
        /// sessionID, threadID, fileName, className, methodName and lineNo start as empty strings
        /// and stay so when their key is absent, so those getters never return null.
        /// </summary>
        private String sessionID = String.Empty;
        /// <summary>
        /// Static: filled once by the static constructor and the same for every statement.
        /// </summary>
        private static String deviceID = String.Empty;
        private static String deviceModel = String.Empty;
        private String threadID = String.Empty;
        private String _loggerName;
        private String fileName = String.Empty;
        private String className = String.Empty;
        private String methodName = String.Empty;
        private String lineNo = String.Empty;

        private DateTime date;
        private LogLevel logLevel;
        private String logStatement;

        static LogStatement()
        {
            // Runs the first time LogStatement is used; the model string joins manufacturer,
            // product name and operating system with single spaces.
            EasClientDeviceInformation info = new EasClientDeviceInformation();
            deviceID = info.Id.ToString();
            deviceModel = info.SystemManufacturer + " " + info.SystemProductName + " " + info.OperatingSystem;
        }

        internal LogStatement(String loggerName, LogLevel logLevel, Dictionary<Object, Object> logStatement)
        {
            _loggerName = loggerName;
            // The timestamp is taken at construction, so it records when the statement was
            // created, not when a persister later writes it on its own thread.
            SetDate();
            setLogLevel(logLevel);
            // setLogStatement runs last and may throw, in which case no object is created.
            setLogStatement(logStatement);
        }

        internal DateTime GetDate()
        {
            return date;
        }

        private void SetDate()
        {
            // DateTime.Now is local time, not UTC.
            date = DateTime.Now;
        }

        internal LogLevel getLogLevel()
        {
            return logLevel;
        }

        private void setLogLevel(LogLevel logLevel)
        {
            this.logLevel = logLevel;
        }

        internal String getLogStatement()
        {
            return logStatement;
        }

        private void setLogStatement(Dictionary<Object,Object> logStatement)
        {
            // Throws when the dictionary is null, lacks a "message" key, or the message's text is
            // empty.
            if (isLogStatementInvalid(logStatement))
            {
                throw new LoggerException(LoggerExceptionCodes.LOG_STATEMENT_NOT_INITIALIZED, "logStatement cannot be null or empty.");
            }
            else
            {
                // Lookups use string keys, so the dictionary's keys must be strings equal to these
                // names. For example, {"message": "saved", "lineNo": 42} gives the message
                // "saved", lineNo "42" and all other context fields empty.
                this.logStatement = logStatement["message"].ToString();
                checkAndSetSessionID(logStatement);
                checkAndSetThreadID(logStatement);
                checkAndSetFileName(logStatement);
                checkAndSetClassName(logStatement);
                checkAndSetMethodName(logStatement);
                checkAndSetLineNo(logStatement);
            }
        }
        private void checkAndSetSessionID(Dictionary<Object, Object> logStatement)
        {
            if (logStatement.ContainsKey("sessionID"))
            {
                sessionID = logStatement["sessionID"].ToString();
            }
        }

        private void checkAndSetThreadID(Dictionary<Object, Object> logStatement)
        {
            // The "threadInfo" entry is what fills threadID.
            if (logStatement.ContainsKey("threadInfo"))
            {
                threadID = logStatement["threadInfo"].ToString();
            }
        }

        private void checkAndSetFileName(Dictionary<Object, Object> logStatement)
        {
            if (logStatement.ContainsKey("fileName"))
            {
                fileName = logStatement["fileName"].ToString();
            }
        }

        private void checkAndSetClassName(Dictionary<Object, Object> logStatement)
        {
            if (logStatement.ContainsKey("className"))
            {
                className = logStatement["className"].ToString();
            }
        }

        private void checkAndSetMethodName(Dictionary<Object, Object> logStatement)
        {
            if (logStatement.ContainsKey("methodName"))
            {
                methodName = logStatement["methodName"].ToString();
            }
        }

        private void checkAndSetLineNo(Dictionary<Object, Object> logStatement)
        {
            if (logStatement.ContainsKey("lineNo"))
            {
                lineNo = logStatement["lineNo"].ToString();
            }
        }

        /// <summary>
        /// Three cases: null is invalid, a dictionary without "message" is invalid, and a present
        /// message is invalid only when its ToString is null or empty.
        /// </summary>
        private Boolean isLogStatementInvalid(Dictionary<Object, Object> logStatement)
        {
            Boolean invalidLogStatement = false;

            if(logStatement == null)
            {
                invalidLogStatement = true;
            }
            else if(logStatement.ContainsKey("message"))
            {
                if(String.IsNullOrEmpty(logStatement["message"].ToString()))
                {
                    invalidLogStatement = true;
                }
            }
            else
            {
                invalidLogStatement = true;
            }
            

            return invalidLogStatement;
        }

        internal String getLoggerName()
        {
            return _loggerName;
        }

        internal string getSessionID()
        {
            return sessionID;
        }

        internal string getDeviceID()
        {
            return deviceID;
        }

        internal string getDeviceModel()
        {
            return deviceModel;
        }

        internal string getThreadID()
        {
            return threadID;
        }

        internal string getFileName()
        {
            return fileName;
        }

        internal string getClassName()
        {
            return className;
        }

        internal string getMethodName()
        {
            return methodName;
        }

        internal string getLineNo()
        {
            return lineNo;
        }
    }
}
