using System;
using TaskFramework.Exceptions;

namespace BinaryDataManager.Exception
{
    /// <summary>
    /// An error of the binary manager, with the blob it concerns when there is one.
    /// </summary>
    public class BinaryDataException : BaseException
    {
        private String blobId;

        public BinaryDataException(int errorCode, String errorDomain)
            : base(errorCode, errorDomain)
        {
        }

        public BinaryDataException(int errorCode, String errorDomain, String blobId)
            : base(errorCode, errorDomain)
        {
            this.blobId = blobId;
        }

        public BinaryDataException(int errorCode, String errorDomain, System.Exception cause, String blobId = null)
            : base(errorCode, errorDomain, cause)
        {
            this.blobId = blobId;
        }

        public String getBlobId => blobId;
    }
}
