/*
 * Checks pausing, resuming and cancelling downloads while they run, against a BinaryStore whose
 * server logs each range request with its headers. Downloads are 3 MiB in 16384-byte ranges, long
 * enough that whileRunning can catch them midway. settledRequests waits for in-flight requests to
 * land before a count is compared. The tests read the Range header of the first request after a
 * resume, the partial file in the local binaries folder, the blob row, and whether cancelled calls
 * ever call back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BinaryDataManager.FFI;
using Framework;
using Stubs;
using Xunit;

namespace Tests
{
    public class DownloadControlTests
    {
        /// <summary>
        /// 3 * 1024 * 1024 = 3145728 bytes at 16384 bytes a range is 192 requests, so a download is
        /// still running when a pause or cancel is sent.
        /// </summary>
        private const int Size = 3 * 1024 * 1024;
        private const double Chunk = 16384.0;

        /// <summary>
        /// Waits until the server has seen a few more requests, so the download is under way.
        /// </summary>
        private static void whileRunning(SyncServer server)
        {
            // Waits for five requests past the current count; the assert fails the test if the
            // server never gets them.
            Assert.True(server.WaitForRequests(server.Received().Count + 5));
        }

        /// <summary>
        /// The request count once requests that were on their way have arrived, checked to stay.
        /// </summary>
        private static int settledRequests(SyncServer server)
        {
            // The first sleep lets requests already sent arrive. The count taken then must not
            // change over the next 700 ms, which shows that no request is still being issued.
            Thread.Sleep(300);
            int count = server.Received().Count;
            Thread.Sleep(700);
            Assert.Equal(count, server.Received().Count);
            return count;
        }

        [Fact]
        public void PauseStopsRequestsAndResumeGoesOnFromTheBytesOnDisk()
        {
            using (BinaryStore store = new BinaryStore())
            {
                byte[] expected = store.AddRecord("big", Size);
                string blobId = store.Create("big", Chunk);
                ScriptCall finished = new ScriptCall();
                BinaryDataFFI.StartDownload(blobId, finished.Success, finished.Error);
                // The partial file is written at binaries/<blobId> in the local folder, so its
                // length is the number of bytes fetched so far.
                string filePath = Path.Combine(store.Local.Path, "binaries", blobId);

                // The first pause is checked at rest; later ones are resumed as soon as their
                // callback comes.
                whileRunning(store.Server);
                ScriptCall firstPause = new ScriptCall();
                BinaryDataFFI.PauseDownload(blobId, firstPause.Success, firstPause.Error);
                Assert.Equal(blobId, firstPause.Next(true)["BlobID"]);
                int settled = settledRequests(store.Server);
                // A paused row reads state 2. The partial file holds between 1 and Size - 1 bytes,
                // and they must equal the server's leading bytes.
                Assert.Equal("2", store.BlobRow(blobId, "state"));
                byte[] partial = File.ReadAllBytes(filePath);
                Assert.InRange(partial.Length, 1, Size - 1);
                Assert.True(expected.Take(partial.Length).SequenceEqual(partial), "the partial file is not the server's first bytes");
                // Completion is awaited on the call given to the latest resume, so finished is
                // replaced at each resume.
                finished = new ScriptCall();
                BinaryDataFFI.ResumeDownload(blobId, finished.Success, finished.Error);
                Assert.True(store.Server.WaitForRequests(settled + 1));
                // The first request after resuming asks for the rest, starting from the bytes
                // already on disk; with 81920 bytes saved, its Range header starts with
                // bytes=81920-.
                Assert.StartsWith("bytes=" + partial.Length + "-", store.Server.Received()[settled].Headers["Range"]);

                // Ten more rounds pause and resume at once, without waiting for requests to
                // settle. The file length read right after the pause callback must still be where
                // the next range begins.
                for (int round = 0; round < 10; round++)
                {
                    whileRunning(store.Server);
                    ScriptCall pause = new ScriptCall();
                    BinaryDataFFI.PauseDownload(blobId, pause.Success, pause.Error);
                    LuaTable paused = pause.Next(true);
                    int requests = store.Server.Received().Count;
                    long onDisk = new FileInfo(filePath).Length;
                    finished = new ScriptCall();
                    BinaryDataFFI.ResumeDownload(blobId, finished.Success, finished.Error);

                    Assert.Equal(blobId, paused["BlobID"]);
                    // A pause answers with a table holding only BlobID.
                    Assert.Single(paused.hashKeys);
                    Assert.True(store.Server.WaitForRequests(requests + 1));
                    Assert.StartsWith("bytes=" + onDisk + "-", store.Server.Received()[requests].Headers["Range"]);
                }

                LuaTable done = finished.Next(true);
                // The finished download answers with exactly two keys, BlobID and FilePath, and
                // after eleven pauses the file still matches the server's bytes.
                Assert.Equal(2, done.hashKeys.Count);
                Assert.Equal(blobId, done["BlobID"]);
                Assert.True(expected.SequenceEqual(File.ReadAllBytes((string)done["FilePath"])), "the resumed file differs");

                ScriptCall notRunning = new ScriptCall();
                BinaryDataFFI.PauseDownload(blobId, notRunning.Success, notRunning.Error);
                // Pausing a download that has finished goes to the error callback.
                notRunning.Next(false);
            }
        }

        [Fact]
        public void CancelStopsRequestsAndForgetsTheBlob()
        {
            using (BinaryStore store = new BinaryStore())
            {
                store.AddRecord("big", Size);
                string blobId = store.Create("big", Chunk);
                ScriptCall download = new ScriptCall();
                BinaryDataFFI.StartDownload(blobId, download.Success, download.Error);
                whileRunning(store.Server);

                ScriptCall cancel = new ScriptCall();
                BinaryDataFFI.CancelDownload(blobId, cancel.Success, cancel.Error);
                // Cancel answers with an empty table, with neither array entries nor keys.
                LuaTable cancelled = cancel.Next(true);
                Assert.Equal(0, cancelled.getLength());
                Assert.Empty(cancelled.hashKeys);
                settledRequests(store.Server);

                // Cancelling unlinks the blob: the record's blobref_image no longer holds the id
                // and its blob row is gone, while the record's other columns stay.
                Assert.NotEqual(blobId, store.Sql("SELECT blobref_image FROM photos WHERE id = 'big'"));
                Assert.Equal("photo big", store.Sql("SELECT name FROM photos WHERE id = 'big'"));
                Assert.Null(store.BlobRow(blobId, "id"));
                // The download's own callbacks must stay silent for 500 ms after the cancel.
                Assert.True(download.Idle(500));

                ScriptCall never = new ScriptCall();
                // An id that was never created cannot be cancelled.
                BinaryDataFFI.CancelDownload("424242", never.Success, never.Error);
                never.Next(false);
            }
        }

        [Fact]
        public void CancelRightAfterStartIsNotLostAndFreesTheSlot()
        {
            using (BinaryStore store = new BinaryStore())
            {
                string[] records = { "first", "second", "third" };
                ScriptCall[] downloads = records.Select(record => new ScriptCall()).ToArray();
                // Each download is cancelled right after it starts. The cancel must still take
                // effect, remove the blob row and unlink the record.
                for (int i = 0; i < records.Length; i++)
                {
                    string record = records[i];
                    store.AddRecord(record, Size);
                    string blobId = store.Create(record, Chunk);
                    BinaryDataFFI.StartDownload(blobId, downloads[i].Success, downloads[i].Error);
                    ScriptCall cancel = new ScriptCall();
                    BinaryDataFFI.CancelDownload(blobId, cancel.Success, cancel.Error);

                    LuaTable cancelled = cancel.Next(true);
                    Assert.Equal(0, cancelled.getLength());
                    Assert.Empty(cancelled.hashKeys);
                    Assert.NotEqual(blobId, store.Sql("SELECT blobref_image FROM photos WHERE id = @p0", record));
                    Assert.Null(store.BlobRow(blobId, "id"));
                }
                // All requests counted up to here come from the cancelled downloads; every later
                // one must be for the fourth record.
                int cancelledRequests = store.Server.Received().Count;

                // 256 * 1024 = 262144 bytes in 16384-byte ranges is 16 requests, and they can only
                // run if the cancels freed their slots.
                byte[] expected = store.AddRecord("fourth", 256 * 1024);
                string fourth = store.Create("fourth", Chunk);
                ScriptCall finished = new ScriptCall();
                BinaryDataFFI.StartDownload(fourth, finished.Success, finished.Error);
                LuaTable done = finished.Next(true);
                Assert.True(expected.SequenceEqual(File.ReadAllBytes((string)done["FilePath"])), "the download after the cancels differs");
                Assert.All(store.Server.Received().Skip(cancelledRequests), request => Assert.Contains("id=fourth", request.Path));
                Assert.All(downloads, download => Assert.True(download.Idle(0), "a cancelled download called back"));
            }
        }

        [Fact]
        public void PausesFreeSlotsForWaitingDownloadsAndDownloadsNotRunningCancelAtOnce()
        {
            using (BinaryStore store = new BinaryStore())
            {
                // The test relies on the three large downloads filling every slot, so the queued
                // and waiting downloads start out waiting.
                string[] running = { "a", "b", "c" };
                string[] blobIds = running.Select(record => { store.AddRecord(record, Size); return store.Create(record, Chunk); }).ToArray();
                foreach (string blobId in blobIds)
                {
                    BinaryDataFFI.StartDownload(blobId, new ScriptCall().Success, null);
                }
                store.AddRecord("queued", 1000);
                string queued = store.Create("queued", Chunk);
                BinaryDataFFI.StartDownload(queued, new ScriptCall().Success, null);
                byte[] expected = store.AddRecord("waiting", 100000);
                string waiting = store.Create("waiting", Chunk);
                ScriptCall finished = new ScriptCall();
                BinaryDataFFI.StartDownload(waiting, finished.Success, finished.Error);

                // A download waiting for a slot is cancelled at once and never requested.
                ScriptCall cancelQueued = new ScriptCall();
                // Cancelling a download that has not begun removes its blob row at once.
                BinaryDataFFI.CancelDownload(queued, cancelQueued.Success, cancelQueued.Error);
                Assert.Empty(cancelQueued.Next(true).hashKeys);
                Assert.Null(store.BlobRow(queued, "id"));

                // Each pause frees a slot; the waiting download takes one.
                whileRunning(store.Server);
                foreach (string blobId in blobIds)
                {
                    ScriptCall pause = new ScriptCall();
                    BinaryDataFFI.PauseDownload(blobId, pause.Success, pause.Error);
                    pause.Next(true);
                }
                // The waiting download is 100000 bytes, or 7 ranges of 16384, and it can only
                // complete after the pauses above free a slot.
                Assert.True(expected.SequenceEqual(File.ReadAllBytes((string)finished.Next(true)["FilePath"])), "the waiting download differs");
                Assert.DoesNotContain(store.Server.Received(), request => request.Path.Contains("id=queued"));

                // A paused download is cancelled at once too.
                ScriptCall cancelPaused = new ScriptCall();
                BinaryDataFFI.CancelDownload(blobIds[0], cancelPaused.Success, cancelPaused.Error);
                Assert.Empty(cancelPaused.Next(true).hashKeys);
                Assert.Null(store.BlobRow(blobIds[0], "id"));
            }
        }
    }
}
