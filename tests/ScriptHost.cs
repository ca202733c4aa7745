/*
 * Gives tests the script host's side of a call and a fresh database to run against. ScriptCall
 * hands out two IJSFunction callbacks that push a success flag and their first argument into a
 * blocking queue, and Next takes one entry with a timeout and asserts which callback it came from.
 * BinaryStore builds the database under the local folder from the schema file plus a photos table,
 * and writes each record's bytes into the server folder at scope/photos/id. Create runs CreateTask
 * through the FFI and waits on a ScriptCall for the blob id. Sql opens a new unpooled connection
 * for each call, so no connection stays open between steps.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Framework;
using Microsoft.Data.Sqlite;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Does the script host's part: a success and an error callback whose calls a test waits for.
    /// </summary>
    public class ScriptCall
    {
        private class Callback : IJSFunction
        {
            private readonly ScriptCall owner;
            private readonly bool success;

            public Callback(ScriptCall owner, bool success)
            {
                this.owner = owner;
                this.success = success;
            }

            public object[] doExecuteClosure(object[] args, bool runAsync = true)
            {
                // Only the first argument is recorded; any later arguments are dropped.
                owner.results.Add(Tuple.Create(success, args[0]));
                return null;
            }
        }

        /// <summary>
        /// Callbacks may arrive on other threads while a test blocks in TryTake, and entries are
        /// taken in the order they arrived.
        /// </summary>
        private readonly BlockingCollection<Tuple<bool, object>> results = new BlockingCollection<Tuple<bool, object>>();
        public readonly IJSFunction Success;
        public readonly IJSFunction Error;

        public ScriptCall()
        {
            Success = new Callback(this, true);
            Error = new Callback(this, false);
        }

        /// <summary>
        /// Waits for the next callback and checks which one it was.
        /// </summary>
        public T Next<T>(bool expectSuccess, int timeoutMs = 60000)
        {
            Assert.True(results.TryTake(out Tuple<bool, object> result, timeoutMs), "no callback came");
            // On a mismatch the message shows which callback came and its argument, e.g. "error: "
            // followed by the error table when success was expected.
            Assert.True(expectSuccess == result.Item1, (result.Item1 ? "success: " : "error: ") + result.Item2);
            // The cast throws InvalidCastException when the argument is not a T.
            return (T)result.Item2;
        }

        public LuaTable Next(bool expectSuccess, int timeoutMs = 60000) => Next<LuaTable>(expectSuccess, timeoutMs);

        /// <summary>
        /// True when nothing arrives within waitMs; if a callback does arrive, it is taken from the
        /// queue and lost to later Next calls.
        /// </summary>
        public bool Idle(int waitMs) => !results.TryTake(out _, waitMs);
    }

    /// <summary>
    /// A local folder with a database made from the shipped schema plus a record table
    /// (photos: id, name, blobref_image), and the sync server stand-in over a folder of its own.
    /// </summary>
    public sealed class BinaryStore : IDisposable
    {
        public const string Db = "app.db";
        public const string Scope = "scope";
        public const string Table = "photos";
        public readonly LocalFolder Local = new LocalFolder();
        public readonly SyncServer Server;

        public BinaryStore()
        {
            Server = new SyncServer(Path.Combine(Local.Path, "server"));
            Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema", "BlobStoreManager.sql")));
            Sql("CREATE TABLE photos (id TEXT PRIMARY KEY, name TEXT, blobref_image TEXT)");
            BinaryDataManager.FFI.BinaryDataFFI.ClearBinaryDataManagerState();
        }

        public object Sql(string sql, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Local.Path, Db) + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                // Values bind in order as @p0, @p1 and so on, which is how the SQL text must refer
                // to them.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                // Returns the first column of the first row, or null when the statement yields no
                // row.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A record whose binary the server holds: random bytes of the given length.
        /// </summary>
        public byte[] AddRecord(string id, int length)
        {
            Sql("INSERT INTO photos (id, name) VALUES (@p0, @p1)", id, "photo " + id);
            byte[] bytes = new byte[length];
            // The seed combines the length with the id's hash, so the same id and length give the
            // same bytes within one process; string hashes differ between runs.
            new Random(length + id.GetHashCode()).NextBytes(bytes);
            // CreateDirectory also succeeds when the folder already exists, so several records can
            // share it.
            string folder = Directory.CreateDirectory(Path.Combine(Server.Folder, Scope, Table)).FullName;
            File.WriteAllBytes(Path.Combine(folder, id), bytes);
            return bytes;
        }

        public LuaTable Pk(string id)
        {
            LuaTable pk = new LuaTable();
            pk.setTable("id", id);
            return pk;
        }

        public LuaTable DownloadConfig(double chunkSize)
        {
            LuaTable config = new LuaTable();
            config.setTable("url", Server.BaseUrl);
            config.setTable("scope", Scope);
            config.setTable("chunkSize", chunkSize);
            return config;
        }

        /// <summary>
        /// CreateTask for the record through BinaryDataFFI; returns the blob id.
        /// </summary>
        public string Create(string id, double chunkSize)
        {
            ScriptCall call = new ScriptCall();
            BinaryDataManager.FFI.BinaryDataFFI.CreateTask(Db, Table, "image", Pk(id), DownloadConfig(chunkSize), call.Success, call.Error);
            // Next(true) asserts that the success callback came first, then reads BlobID from its
            // table.
            return (string)call.Next(true)["BlobID"];
        }

        /// <summary>
        /// Gives null when no row has that id; otherwise the column's value as text.
        /// </summary>
        public string BlobRow(string blobId, string column) => Sql("SELECT " + column + " FROM konysyncBLOBSTOREMANAGER WHERE id = @p0", blobId)?.ToString();

        public void Dispose()
        {
            // The server goes first because its folder lies inside Local.Path, which Local's
            // Dispose deletes.
            Server.Dispose();
            Local.Dispose();
        }
    }
}
