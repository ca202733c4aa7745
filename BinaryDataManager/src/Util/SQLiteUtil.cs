using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BinaryDataManager.Constants;
using BinaryDataManager.Exception;
using SQLitePCL;

namespace BinaryDataManager.Util
{
    /// <summary>
    /// Builds and runs the statements of the binary manager. Table and column names are quoted,
    /// every value goes in as a parameter. The mutex serialises access to the databases.
    /// </summary>
    public class SQLiteUtil
    {
        public static Mutex mutex = new Mutex();

        /// <summary>
        /// Returns the statement on its first row (DataCount 0 when no row matches) and leaves the
        /// mutex held: the caller disposes the statement and releases the mutex.
        /// </summary>
        public static SQLiteStatement ExecuteSelect(SQLiteConnection connection, String tableName, List<String> columns, Dictionary<String, String> whereClause)
        {
            mutex.WaitOne();
            SQLiteStatement statement = null;
            try
            {
                String columnList = (columns == null || columns.Count == 0) ? "*" : String.Join(", ", columns.Select(quote));
                statement = prepare(connection, "SELECT " + columnList + " FROM " + quote(tableName) + where(whereClause), null, whereClause);
                statement.Step();
                return statement;
            }
            catch (System.Exception e)
            {
                statement?.Dispose();
                mutex.ReleaseMutex();
                throw failure(e);
            }
        }

        /// <summary>
        /// Returns the number of rows changed.
        /// </summary>
        public static int ExecuteUpdate(SQLiteConnection connection, String tableName, Dictionary<String, String> values, Dictionary<String, String> whereClause)
        {
            String assignments = String.Join(", ", values.Keys.Select((column, i) => quote(column) + " = @v" + i));
            return execute(connection, "UPDATE " + quote(tableName) + " SET " + assignments + where(whereClause), values, whereClause);
        }

        /// <summary>
        /// Returns the number of rows deleted.
        /// </summary>
        public static int ExecuteDelete(SQLiteConnection connection, String tableName, Dictionary<String, String> whereClause)
        {
            return execute(connection, "DELETE FROM " + quote(tableName) + where(whereClause), null, whereClause);
        }

        /// <summary>
        /// Returns the new row's rowid, -1 when the insert failed.
        /// </summary>
        public static long ExecuteInsert(SQLiteConnection connection, String tableName, Dictionary<String, String> values)
        {
            String columns = String.Join(", ", values.Keys.Select(quote));
            String parameters = String.Join(", ", values.Keys.Select((column, i) => "@v" + i));
            try
            {
                execute(connection, "INSERT INTO " + quote(tableName) + " (" + columns + ") VALUES (" + parameters + ")", values, null);
                // The last rowid belongs to the connection, so it needs no mutex.
                return connection.LastInsertRowId();
            }
            catch (BinaryDataException)
            {
                return -1;
            }
        }

        private static int execute(SQLiteConnection connection, String sql, Dictionary<String, String> values, Dictionary<String, String> whereClause)
        {
            mutex.WaitOne();
            try
            {
                using (SQLiteStatement statement = prepare(connection, sql, values, whereClause))
                {
                    statement.Step();
                }
                return connection.ChangesCount();
            }
            catch (System.Exception e)
            {
                throw failure(e);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private static SQLiteStatement prepare(SQLiteConnection connection, String sql, Dictionary<String, String> values, Dictionary<String, String> whereClause)
        {
            SQLiteStatement statement = connection.Prepare(sql);
            int i = 0;
            foreach (String value in values?.Values ?? Enumerable.Empty<String>())
            {
                statement.Bind("@v" + i++, value);
            }
            i = 0;
            foreach (String value in whereClause?.Values ?? Enumerable.Empty<String>())
            {
                statement.Bind("@w" + i++, value);
            }
            return statement;
        }

        private static String where(Dictionary<String, String> whereClause)
        {
            if (whereClause == null || whereClause.Count == 0)
            {
                return "";
            }
            return " WHERE " + String.Join(" AND ", whereClause.Keys.Select((column, i) => quote(column) + " = @w" + i));
        }

        private static String quote(String identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        private static BinaryDataException failure(System.Exception e)
        {
            return new BinaryDataException(BinaryErrorConstants.CODE_SQLITE_EXECUTE_FAILED, BinaryErrorConstants.MSG_SQLITE_EXECUTE_FAILED + " " + e.Message, e);
        }
    }
}
