// Stand-in for the SQLitePCL connection and statement types the binary manager used, handed on to
// Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace SQLitePCL
{
    public enum SQLiteResult
    {
        ROW,
        DONE
    }

    public class SQLiteConnection : IDisposable
    {
        internal readonly SqliteConnection connection;

        public SQLiteConnection(string path)
        {
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            connection.Open();
        }

        public SQLiteStatement Prepare(string sql) => new SQLiteStatement(this, sql);

        /// <summary>
        /// Rows changed by the last INSERT, UPDATE or DELETE.
        /// </summary>
        public int ChangesCount() => Convert.ToInt32(scalar("SELECT changes()"));

        public long LastInsertRowId() => Convert.ToInt64(scalar("SELECT last_insert_rowid()"));

        private object scalar(string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public void Dispose() => connection.Dispose();
    }

    /// <summary>
    /// A prepared statement; after a Step that gives ROW the indexer reads the current row.
    /// </summary>
    public class SQLiteStatement : IDisposable
    {
        private readonly SqliteCommand command;
        private SqliteDataReader reader;
        private bool onRow;

        internal SQLiteStatement(SQLiteConnection connection, string sql)
        {
            command = connection.connection.CreateCommand();
            command.CommandText = sql;
        }

        public void Bind(string parameterName, object value)
        {
            command.Parameters.AddWithValue(parameterName, value ?? DBNull.Value);
        }

        public SQLiteResult Step()
        {
            if (reader == null) reader = command.ExecuteReader();
            onRow = reader.Read();
            return onRow ? SQLiteResult.ROW : SQLiteResult.DONE;
        }

        /// <summary>
        /// The number of columns of the current row, 0 when there is none.
        /// </summary>
        public int DataCount => onRow ? reader.FieldCount : 0;

        /// <summary>
        /// The named column of the current row; null for SQL NULL or when there is no row.
        /// </summary>
        public object this[string column]
        {
            get
            {
                if (!onRow) return null;
                object value = reader.GetValue(reader.GetOrdinal(column));
                return value is DBNull ? null : value;
            }
        }

        public void Dispose()
        {
            reader?.Dispose();
            command.Dispose();
        }
    }
}
