using System;

namespace TaskFramework.Exceptions
{
	/// <summary>
	/// Base of the errors that carry an error code and domain; the domain is also the message.
	/// </summary>
	public class BaseException : Exception
	{
        private int errorCode;
        private String errorDomain;

        public BaseException(int errorCode, String errorDomain)
            : base(errorDomain)
        {
            this.errorCode = errorCode;
            this.errorDomain = errorDomain;
        }

        public BaseException(int errorCode, String errorDomain, Exception cause)
            : base(errorDomain, cause)
        {
            this.errorCode = errorCode;
            this.errorDomain = errorDomain;
        }

        public int getErrorCode => errorCode;

        public String getErrorDomain => errorDomain;
	}
}
