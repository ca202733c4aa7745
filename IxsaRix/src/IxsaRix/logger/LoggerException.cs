/*
 * Base exception for the logger, carrying an integer code and optional extra context. The coded
 * constructors take Message from LoggerExceptionCodes.getString(code). The string passed to them
 * goes into extraContext and appears only in verbose getMessage output.
 */
using IxsaRix.exception;
using System;

namespace IxsaRix.logger
{
    public class LoggerException : Exception
    {

        private int code;
        private string extraContext;

        public LoggerException() : base()
        {
            // Without a code, Message is Exception's default text and getMessage shows code -1.
            code = -1;
            extraContext = null;
        }

        public LoggerException(int code, string str):base(LoggerExceptionCodes.getString(code))
        {
            this.code = code;
            extraContext = str;
        }
        public LoggerException(int code, Exception cause) : base(LoggerExceptionCodes.getString(code), cause)
        {
            this.code = code;
            extraContext = null;
        }
        
        public LoggerException(int code, string extraContext, Exception cause) : base(LoggerExceptionCodes.getString(code), cause)
        {
            this.extraContext = extraContext;
            this.code = code;
        }

        public string getMessage()
        {
            // For code 303 this gives [Error Code:303][FILE_LOG_PERSISTER_IO_EXCEPTION].
            return "[Error Code:" + code + "]" + "[" + base.Message + "]";
        }

        public string getMessage(bool verbose)
        {
            // Extra context is appended only when verbose is requested and context is present;
            // otherwise the short form is returned.
            if (verbose && (extraContext != null))
            {
                return "[Error Code:" + code + "]" + "[" + base.Message + "]" + "[" + extraContext + "]";
            }
            else
            {
                return getMessage();
            }
        }
        public int getCode()
        {
            return code;
        }

        public void setCode(int code)
        {
            this.code = code;
        }

        public string getExtraContext()
        {
            return extraContext;
        }
    }
}
