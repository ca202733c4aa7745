using System;
using System.IO;
using SQLitePCL;
using Windows.Storage;

namespace BinaryDataManager.Util
{
    /// <summary>
    /// A connection to the SQLite database file of the given name in the app's local folder.
    /// </summary>
    public class DatabaseHandler
    {
        private SQLiteConnection connection;

        public DatabaseHandler(String dbname)
        {
            connection = new SQLiteConnection(Path.Combine(ApplicationData.Current.LocalFolder.Path, dbname));
        }

        public SQLiteConnection getConnection() => connection;

        public void close()
        {
            connection?.Dispose();
            connection = null;
        }
    }
}
