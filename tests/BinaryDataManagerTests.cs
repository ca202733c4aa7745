/*
 * Drives the binary data manager end to end through BinaryDataFFI. A BinaryStore supplies the
 * database, the photos table and a local server that counts the requests it receives. Each test
 * adds records, creates a blob task that links a blob row to a record, and then downloads, reads
 * paths or deletes. It checks the blob row's columns, the file on disk and how many requests the
 * server got. Results come back through a ScriptCall's success and error callbacks, and Next(true)
 * or Next(false) takes the table from the callback the test expects.
 */
using System;
using System.IO;
using System.Linq;
using BinaryDataManager.Constants;
using BinaryDataManager.FFI;
using Framework;
using Logger.Core;
using Logger.UserHelperClasses;
using Xunit;
using static IxsaRix.Constants.Loglevel;

namespace Tests
{
    public class BinaryDataManagerTests
    {
        /// <summary>
        /// Starts a download and returns the table given to its callback. expectSuccess tells Next
        /// which of the two callbacks should answer, so a test that expects failure still gets the
        /// error table to inspect.
        /// </summary>
        private static LuaTable download(string blobId, bool expectSuccess)
        {
            ScriptCall call = new ScriptCall();
            BinaryDataFFI.StartDownload(blobId, call.Success, call.Error);
            return call.Next(expectSuccess);
        }

        [Fact]
        public void CreateTaskLinksANewBlobRowAndLogsThroughTheLogger()
        {
            using (BinaryStore store = new BinaryStore())
            using (ConsoleCapture console = new ConsoleCapture())
            {
                // The same deactivatePersistors(7) call runs here and again at the end of the
                // test, around the logger config set just below.
                LordevelNativeFacade.deactivatePersistors(7);
                // With the level at TRACE, the test expects the manager's tagged lines on the
                // captured console, which WaitFor below looks for.
                LordevelNativeFacade.setConfig(new LoggerConfig { LoggerLevel = LogLevel.TRACE, ActivatedPersistorList = 2 });
                store.AddRecord("r1", 10);
                // The second argument is the chunk size. Create links a new blob row to the
                // record: blobref_image holds the returned id, and the row starts in state 0 with
                // the record's table name.
                string blobId = store.Create("r1", 4.0);

                Assert.Equal(blobId, store.Sql("SELECT blobref_image FROM photos WHERE id = 'r1'"));
                Assert.Equal("0", store.BlobRow(blobId, "state"));
                Assert.Equal("photos", store.BlobRow(blobId, "tableName"));
                console.WaitFor("[BinaryDataManager]");

                ScriptCall missing = new ScriptCall();
                // No record "nobody" was added, so creating a task for its key must fail, and the
                // error table carries both a code and a message.
                BinaryDataFFI.CreateTask(BinaryStore.Db, BinaryStore.Table, "image", store.Pk("nobody"), store.DownloadConfig(4.0), missing.Success, missing.Error);
                LuaTable error = missing.Next(false);
                Assert.NotNull(error["errorCode"]);
                Assert.NotNull(error["errorMessage"]);
                LordevelNativeFacade.deactivatePersistors(7);
            }
        }

        [Fact]
        public void StartDownloadFetchesRangesOrAllAtOnceIdentically()
        {
            using (BinaryStore store = new BinaryStore())
            {
                // A chunk size of 10000 downloads in ranges, and one of 0 fetches the whole file
                // in a single request; both must give the same bytes and the same row.
                foreach (double chunkSize in new[] { 10000.0, 0.0 })
                {
                    // A key value holding a space, "&" and "=" names one record.
                    string id = "r" + chunkSize + " & id=other";
                    byte[] expected = store.AddRecord(id, 64 * 1024 + 17);
                    string blobId = store.Create(id, chunkSize);
                    // The server counts requests across both loop runs, so only the difference
                    // from this count belongs to this download.
                    int before = store.Server.Received().Count;
                    LuaTable done = download(blobId, true);

                    Assert.Equal(blobId, done["BlobID"]);
                    string filePath = (string)done["FilePath"];
                    Assert.Equal(expected, File.ReadAllBytes(filePath));
                    Assert.Equal("4", store.BlobRow(blobId, "state"));
                    Assert.Equal(expected.Length.ToString(), store.BlobRow(blobId, "size"));
                    Assert.Equal(filePath, store.BlobRow(blobId, "localPath"));
                    int requests = store.Server.Received().Count - before;
                    // Worked example: 64 * 1024 + 17 = 65553 bytes, which 10000-byte ranges cover
                    // in 7 requests, the last one 5553 bytes; with chunk size 0 it is 1 request.
                    Assert.Equal(chunkSize > 0 ? 7 : 1, requests);
                }
            }
        }

        [Fact]
        public void RepeatedRangeDownloadsAreByteIdentical()
        {
            using (BinaryStore store = new BinaryStore())
            {
                // Sizes 40000 to 40019 with 4096-byte ranges give 10 requests each, the last one
                // 3136 to 3155 bytes long, so a short final range is tried at twenty lengths.
                for (int run = 0; run < 20; run++)
                {
                    string id = "run" + run;
                    byte[] expected = store.AddRecord(id, 40000 + run);
                    string blobId = store.Create(id, 4096.0);
                    LuaTable done = download(blobId, true);
                    Assert.True(expected.SequenceEqual(File.ReadAllBytes((string)done["FilePath"])), "run " + run + " differs");
                }
            }
        }

        [Fact]
        public void StartDownloadErrorsAndAFailedBlobCanStartAgain()
        {
            using (BinaryStore store = new BinaryStore())
            {
                // Blob id 12345 was never created, so both starting and pausing it fail, and
                // pausing fails with the not-created code.
                Assert.NotNull(download("12345", false)["errorCode"]);
                ScriptCall pause = new ScriptCall();
                BinaryDataFFI.PauseDownload("12345", pause.Success, pause.Error);
                Assert.Equal(BinaryErrorConstants.CODE_DOWNLOAD_TASK_NOT_CREATED, pause.Next(false)["errorCode"]);

                // The record is inserted straight into the table, so the server holds no file for
                // it; the download fails and leaves state 3.
                store.Sql("INSERT INTO photos (id, name) VALUES ('absent', 'no file on the server')");
                string blobId = store.Create("absent", 1000.0);
                download(blobId, false);
                Assert.Equal("3", store.BlobRow(blobId, "state"));

                // Writing the file under the server folder's Scope/Table path lets the same failed
                // blob id start again and finish with those three bytes.
                File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(store.Server.Folder, BinaryStore.Scope, BinaryStore.Table)).FullName, "absent"), new byte[] { 1, 2, 3 });
                LuaTable done = download(blobId, true);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes((string)done["FilePath"]));
            }
        }

        [Fact]
        public void FilePathIsGivenOnlyAfterTheDownload()
        {
            using (BinaryStore store = new BinaryStore())
            {
                // The path is refused before any task exists, and again after Create while nothing
                // is downloaded. Only after the download does it match the callback's FilePath.
                store.AddRecord("r1", 3000);
                ScriptCall before = new ScriptCall();
                BinaryDataFFI.getBinaryDataFilePath(BinaryStore.Db, BinaryStore.Table, "image", store.Pk("r1"), before.Success, before.Error);
                before.Next(false);

                string blobId = store.Create("r1", 1000.0);
                ScriptCall started = new ScriptCall();
                BinaryDataFFI.getBinaryDataFilePath(BinaryStore.Db, BinaryStore.Table, "image", store.Pk("r1"), started.Success, started.Error);
                started.Next(false);

                string filePath = (string)download(blobId, true)["FilePath"];
                ScriptCall after = new ScriptCall();
                BinaryDataFFI.getBinaryDataFilePath(BinaryStore.Db, BinaryStore.Table, "image", store.Pk("r1"), after.Success, after.Error);
                Assert.Equal(filePath, after.Next(true)["FilePath"]);

                // A blob reference without its blob-store row has no path, and can still be
                // downloaded.
                byte[] expected = store.AddRecord("dangling", 3000);
                // Pointing blobref_image at 999 with no blob row makes the path lookup fail with
                // the invalid-state code, and Create then reuses 999 as the blob id.
                store.Sql("UPDATE photos SET blobref_image = '999' WHERE id = 'dangling'");
                ScriptCall dangling = new ScriptCall();
                BinaryDataFFI.getBinaryDataFilePath(BinaryStore.Db, BinaryStore.Table, "image", store.Pk("dangling"), dangling.Success, dangling.Error);
                Assert.Equal(BinaryErrorConstants.CODE_INVALID_STATE_FOR_BINARY_OPERATION, dangling.Next(false)["errorCode"]);
                Assert.Equal("999", store.Create("dangling", 1000.0));
                Assert.Equal(expected, File.ReadAllBytes((string)download("999", true)["FilePath"]));
            }
        }

        [Fact]
        public void DeleteBinaryObjectDeletesTheFileOrMarksARecordWithoutBlob()
        {
            using (BinaryStore store = new BinaryStore())
            {
                // The option value is the string "true", and the result flags come back as the
                // strings "True".
                LuaTable options = new LuaTable();
                options.setTable("shouldDeleteBeforeSyncSession", "true");

                store.AddRecord("r1", 2000);
                // Once the downloaded file exists, deleting removes it and leaves the blob row in
                // state 5.
                string blobId = store.Create("r1", 0.0);
                string filePath = (string)download(blobId, true)["FilePath"];
                ScriptCall delete = new ScriptCall();
                BinaryDataFFI.DeleteBinaryObject(BinaryStore.Db, BinaryStore.Table, "image", store.Pk("r1"), options, delete.Success, delete.Error);
                LuaTable deleted = delete.Next(true);
                Assert.Equal(blobId, deleted["BlobID"]);
                Assert.Equal("True", deleted["IsFileDeleted"]);
                Assert.Equal("True", deleted["IsBinaryRecordMarkedForDelete"]);
                Assert.False(File.Exists(filePath));
                Assert.Equal("5", store.BlobRow(blobId, "state"));

                // A record that never had a blob gets a new blob row at delete time; its id is
                // written to blobref_image and the row reads state 5.
                store.Sql("INSERT INTO photos (id, name) VALUES ('r2', 'never downloaded')");
                ScriptCall mark = new ScriptCall();
                BinaryDataFFI.DeleteBinaryObject(BinaryStore.Db, BinaryStore.Table, "image", store.Pk("r2"), options, mark.Success, mark.Error);
                string marked = (string)mark.Next(true)["BlobID"];
                Assert.Equal(marked, store.Sql("SELECT blobref_image FROM photos WHERE id = 'r2'"));
                Assert.Equal("5", store.BlobRow(marked, "state"));
            }
        }

        [Fact]
        public void ClearStateForgetsCreatedTasks()
        {
            using (BinaryStore store = new BinaryStore())
            {
                store.AddRecord("r1", 100);
                string blobId = store.Create("r1", 0.0);
                // After the state is cleared, the blob id that Create returned no longer starts a
                // download, and the error callback answers.
                BinaryDataFFI.ClearBinaryDataManagerState();
                download(blobId, false);
            }
        }
    }
}
