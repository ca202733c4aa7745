/*
 * Runs three demonstrations in order. First comes a composite task whose third subtask waits for
 * the other two. Then, against a local SyncServer rooted in the app folder, a logger writes to a
 * file and the network. Last, a chunked binary download is compared byte for byte with the file
 * the server holds. Each step blocks on an event or polls with a limit, so each one returns after
 * it prints its results or after its waits run out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BinaryDataManager.FFI;
using Framework;
using IxsaRix.Core;
using Microsoft.Data.Sqlite;
using Stubs;
using TaskFramework.Constants;
using TaskFramework.Core;

namespace Example
{
    /// <summary>
    /// Does a caller's part with each library in turn and prints what came out.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Sets its event only on the Ended state, so RunCompositeTask's wait returns once the task
        /// ends or after 30 seconds.
        /// </summary>
        private class EndListener : ITaskListener
        {
            public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();

            public void taskEventReceived(TaskEvent taskEvent)
            {
                if (taskEvent.getCurrentTaskState() == TaskState.Ended) Ended.Set();
            }
        }

        /// <summary>
        /// A script callback that prints the table it is given.
        /// </summary>
        private class PrintingCallback : IJSFunction
        {
            /// <summary>
            /// Each Set releases one wait and then resets itself, so the same callback can signal
            /// both the task-creation step and the download step. Table holds the last table passed
            /// in.
            /// </summary>
            public readonly AutoResetEvent Called = new AutoResetEvent(false);
            public LuaTable Table;
            private readonly string name;

            public PrintingCallback(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Casts the first argument to LuaTable, so any other argument type throws here.
            /// </summary>
            public object[] doExecuteClosure(object[] args, bool runAsync = true)
            {
                Table = (LuaTable)args[0];
                Console.WriteLine("Binary data manager: " + name + " " + Table);
                Called.Set();
                return null;
            }
        }

        public static void Main()
        {
            RunCompositeTask();
            // The server is disposed only after both the logger and the download have used it; the
            // composite task needs no server and runs before it is created.
            using (SyncServer server = new SyncServer(Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "server")))
            {
                RunLogger(server);
                RunBinaryDownload(server);
            }
        }

        private static void RunBinaryDownload(SyncServer server)
        {
            string local = Windows.Storage.ApplicationData.Current.LocalFolder.Path;
            byte[] sample = new byte[50000];
            // A fixed seed gives the same 50000 bytes on every run. The file sits under the server
            // folder at scope/photos/p1, the same scope, table and key that the download below
            // names.
            new Random(7).NextBytes(sample);
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(server.Folder, "scope", "photos")).FullName, "p1"), sample);

            string db = Path.Combine(local, "example.db");
            // Starts the database from scratch for the schema script; Pooling=False lets the file
            // close on dispose instead of being held in a pool.
            File.Delete(db);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + db + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema", "BlobStoreManager.sql"))
                    + "CREATE TABLE photos (id TEXT PRIMARY KEY, name TEXT, blobref_image TEXT); INSERT INTO photos (id, name) VALUES ('p1', 'a sample photo');";
                command.ExecuteNonQuery();
            }

            LuaTable pk = new LuaTable();
            pk.setTable("id", "p1");
            LuaTable config = new LuaTable();
            config.setTable("url", server.BaseUrl);
            config.setTable("scope", "scope");
            // At 16384 bytes a chunk, the 50000-byte sample takes three full chunks and a last one
            // of 848 bytes.
            config.setTable("chunkSize", 16384.0);
            PrintingCallback success = new PrintingCallback("success");
            PrintingCallback error = new PrintingCallback("error");

            BinaryDataFFI.CreateTask("example.db", "photos", "image", pk, config, success, error);
            // The outcome is not checked. If only the error callback ran, success.Table stays
            // null, and the ?. below passes a null blob id.
            WaitHandle.WaitAny(new WaitHandle[] { success.Called, error.Called }, TimeSpan.FromSeconds(30));
            BinaryDataFFI.StartDownload((string)success.Table?["BlobID"], success, error);
            WaitHandle.WaitAny(new WaitHandle[] { success.Called, error.Called }, TimeSpan.FromSeconds(30));
            // The table is read right after this call with no wait, so the path comes from this
            // call only if its callback ran before the call returned.
            BinaryDataFFI.getBinaryDataFilePath("example.db", "photos", "image", pk, success, error);
            string filePath = (string)success.Table?["FilePath"];
            // A null path prints "does not match" without reading any file.
            Console.WriteLine("Binary data manager: the downloaded file " + (filePath != null && File.ReadAllBytes(filePath).SequenceEqual(sample) ? "matches" : "does not match") + " the server's");
        }

        private static void RunLogger(SyncServer server)
        {
            LordevelJSFacade.setConfig(new Dictionary<object, object>
            {
                { "appInfo", new Dictionary<object, object> { { "appID", "example" }, { "appVersion", "1.0" } } },
                { "logFilterConfig", new Dictionary<object, object> { { "logLevel", 4 } } },
                { "activatedPersistorList", 7 },
                { "persistors", new List<object>
                    {
                        new Dictionary<object, object> { { "type", 1 }, { "properties", new Dictionary<object, object> { { "maxFileSize", 10240 }, { "maxNumberOfLogFiles", 2 } } } },
                        new Dictionary<object, object> { { "type", 4 }, { "properties", new Dictionary<object, object> { { "URL", server.BaseUrl + "deviceLogs" } } } }
                    }
                }
            });
            LordevelJSFacade.setClaimsToken("example-token");
            LordevelJSFacade logger = new LordevelJSFacade("example");
            logger.logDebug(new Dictionary<object, object> { { "message", "a debug line, below the level" } });
            logger.logInfo(new Dictionary<object, object> { { "message", "an info line" } });
            logger.logWarning(new Dictionary<object, object> { { "message", "a warning line" } });
            logger.logError(new Dictionary<object, object> { { "message", "an error line" } });
            // Runs before the waits below, which look for one network request and a non-empty log
            // file.
            LordevelJSFacade.flush();

            string logFolder = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "IxsaRix");
            bool received = server.WaitForRequests(1);
            // Polls every 100 ms, at most 300 times (about 30 seconds), until some .log file in
            // the logger folder has content.
            for (int waited = 0; waited < 300 && !Directory.GetFiles(logFolder, "*.log").Any(f => new FileInfo(f).Length > 0); waited++) Thread.Sleep(100);
            // Picks the most recently written file; LastOrDefault gives null when there is none,
            // which prints as nothing.
            Console.WriteLine("Logger: log file " + Directory.GetFiles(logFolder, "*.log").OrderBy(f => File.GetLastWriteTimeUtc(f)).LastOrDefault());
            // Prints the body of the first request the server stored, read from its body file.
            Console.WriteLine("Logger: the server received " + (received ? File.ReadAllText(server.Received()[0].BodyFile) : "nothing"));
        }

        /// <summary>
        /// Builds an unnamed subtask whose body writes its own pair, copies each input entry under
        /// the prefix "from ", and then stops the subtask from inside the body. Going by
        /// DependencyMatrix, join's input holds the outputs of fetch and read, so join's output
        /// also gains "from fetched" and "from read".
        /// </summary>
        private static LordevelSyncTask Step(string key, string value)
        {
            return new LordevelSyncTask(null, (task, output, error) =>
            {
                output[key] = value;
                foreach (KeyValuePair<string, object> input in task.InputContext) output["from " + input.Key] = input.Value;
                task.stop();
            });
        }

        private static void RunCompositeTask()
        {
            LordevelSyncTask fetch = Step("fetched", "header");
            LordevelSyncTask read = Step("read", "body");
            LordevelSyncTask join = Step("joined", "header+body");
            LordevelSyncTask composite = new LordevelSyncTask("composite");
            // The two edges into join make it the only subtask with prerequisites, so fetch and
            // read are the ones that have none.
            composite.addDependencyBetween(fetch, join);
            composite.addDependencyBetween(read, join);
            EndListener listener = new EndListener();
            // Subscribing before start means an Ended event raised soon after starting still
            // reaches the listener.
            composite.subscribeForTaskUpdates(listener);
            composite.start();
            listener.Ended.Wait(TimeSpan.FromSeconds(30));
            // Prints the state and output even if the wait above timed out.
            Console.WriteLine("Task framework: composite task " + composite.getState + ", output:");
            foreach (KeyValuePair<string, object> entry in composite.OutputContext)
            {
                Console.WriteLine("  " + entry.Key + " = " + entry.Value);
            }
        }
    }
}
