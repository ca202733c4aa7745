/*
 * Pairs numeric error codes with message texts for the binary manager. Each CODE_ constant has a
 * MSG_ constant with the same suffix, and the codes run without gaps from 7001 to 7013. A thrower
 * passes one pair to BinaryDataException, and BaseException uses the message both as its error
 * domain and as the Exception message.
 */
using System;

namespace BinaryDataManager.Constants
{
    /// <summary>
    /// Holds only constants, so callers compare codes by value through getErrorCode rather than by
    /// exception type.
    /// </summary>
    public class BinaryErrorConstants
    {
        public const int CODE_BINARY_RECORD_DOES_NOT_EXIST = 7001;
        public const int CODE_DOWNLOAD_TASK_NOT_CREATED = 7002;
        public const int CODE_NULL_DOWNLOAD_TASK_ID_RECEIVED = 7003;
        public const int CODE_TASK_ALREADY_STARTED_EXCEPTION = 7004;
        public const int CODE_INVALID_STATE_FOR_BINARY_OPERATION = 7005;
        public const int CODE_INVALID_STATE_FOR_DOWNLOAD_TASK_CREATION = 7006;
        /// <summary>
        /// SQLiteUtil.failure raises this code for every failed prepare, bind or step, appending a
        /// space and the underlying exception's message to the text below.
        /// </summary>
        public const int CODE_SQLITE_EXECUTE_FAILED = 7007;
        public const int CODE_FILE_OPERATION_FAILED = 7008;
        public const int CODE_DOWNLOAD_OPERATION_INTERRUPTED = 7009;
        public const int CODE_BINARY_DOWNLOAD_FAILED = 7010;
        /// <summary>
        /// Belongs with the Range request header in BinaryConstants: a ranged download expects the
        /// reply to name its returned byte span in a Content-Range header.
        /// </summary>
        public const int CODE_CONTENT_RANGE_NOT_RECEIVED = 7011;
        public const int CODE_FAILED_TO_CONNECT_TO_SERVER = 7012;
        public const int CODE_HTTP_REQUEST_FAILED = 7013;

        public const String MSG_BINARY_RECORD_DOES_NOT_EXIST = "The binary record does not exist";
        public const String MSG_DOWNLOAD_TASK_NOT_CREATED = "No download task was created ";
        public const String MSG_NULL_DOWNLOAD_TASK_ID_RECEIVED = "The download task id is null ";
        public const String MSG_TASK_ALREADY_STARTED_EXCEPTION = "The download task has already started";
        public const String MSG_INVALID_STATE_FOR_BINARY_OPERATION = "The binary is in a state that does not allow this operation";
        public const String MSG_INVALID_STATE_FOR_DOWNLOAD_TASK_CREATION = "The binary is in a state that does not allow a download task";
        public const String MSG_SQLITE_EXECUTE_FAILED = "The database operation failed";
        public const String MSG_FILE_OPERATION_FAILED = "The file operation failed ";
        public const String MSG_DOWNLOAD_OPERATION_INTERRUPTED = "The download was interrupted ";
        public const String MSG_BINARY_DOWNLOAD_FAILED = "The binary download failed";
        public const String MSG_CONTENT_RANGE_NOT_RECEIVED = "The server sent no Content-Range header";
        public const String MSG_FAILED_TO_CONNECT_TO_SERVER = "Could not connect to the server";
        public const String MSG_HTTP_REQUEST_FAILED = "The HTTP request failed";
    }
}
