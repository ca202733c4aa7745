using System;
using System.IO;
using Windows.Storage;

namespace BinaryDataManager.Constants
{
    public class BinaryConstants
    {
        // Keys of a download task's input and output contexts.
        public const String BLOB_ID = "blobId";
        public const String SOURCE_DB = "sourceDb";
        public const String TABLE_NAME = "tableName";
        public const String BINARY_COLUMN = "binaryColumn";
        public const String PRIMARY_KEY_TABLE = "primaryKeyTable";
        public const String FILE_PATH = "filePath";
        public const String TOTAL_FILE_SIZE = "TotalFileSize";
        public const String TOTAL_BYTES_DOWNLOADED = "TotalBytesDownloaded";

        // Keys of the download config a script hands in.
        public const String DOWNLOAD_URL = "url";
        public const String SCOPE_NAME = "scope";
        public const String CHUNK_SIZE = "chunkSize";
        public const String HEADERS = "headers";
        public const String SESSION_ID = "sessionId";
        public const String CLIENT_ID = "clientId";

        /// <summary>
        /// Both the config key of the auth token and the name of the header that carries it.
        /// </summary>
        public const String LORDEVEL_AUTH_HEADER = "X-Lordevel-Authorization";
        public const String RANGE_HEADER = "Range";
        public const String RANGE_HEADER_VALUE = "bytes={0}-{1}";
        public const String ASTERISK = "*";
        public static readonly byte[] EMPTY_BUFFER = new byte[0];
        public const String NULL_FILE_PATH = "";

        public const int MAX_PARALLEL_DOWNLOADS = 3;

        /// <summary>
        /// The blob folder under the app's local folder.
        /// </summary>
        public const String PARENT_DIRECTORY_NAME = "binaries";
        public static String PARENT_DIRECTORY_PATH => Path.Combine(ApplicationData.Current.LocalFolder.Path, PARENT_DIRECTORY_NAME);

        // States of a blob-store row; each is its own index in states.
        public const int DOWNLOAD_NOT_STARTED = 0;
        public const int DOWNLOAD_STARTED = 1;
        public const int DOWNLOAD_PAUSED = 2;
        public const int DOWNLOAD_FAILED = 3;
        public const int FILE_AVAILABLE = 4;
        public const int DELETE_ACCEPTED = 5;
        public static readonly String[] states = { "DOWNLOAD_NOT_STARTED", "DOWNLOAD_STARTED", "DOWNLOAD_PAUSED", "DOWNLOAD_FAILED", "FILE_AVAILABLE", "DELETE_ACCEPTED" };
    }
}
