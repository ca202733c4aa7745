/*
 * Tests the binary polling loop. DownloadUtil.BinaryThreadInit is given four script-side
 * functions: the loop calls the first when it is ready for jobs, takes a job table from the
 * second, and reports each job to the third on success or the fourth on failure. PollingScript
 * records these calls, while a SyncServer receives the posted forms and saves their bodies. The
 * checks cover upload, delete and download jobs, malformed jobs, server and network errors, and
 * that an empty or null job list leaves the loop waiting until notifyToPrepareJobs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using BinaryDataManager.BinaryUtil;
using Framework;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The script layer's side of the polling loop: it hands out the job tables a test offers and
    /// records what the universal callbacks receive. The loop is one per process, so it is started
    /// once and every test leaves it waiting for notifyToProcessJobs.
    /// </summary>
    public class PollingScript
    {
        /// <summary>
        /// Wraps a delegate as an IJSFunction; runAsync is ignored and the delegate runs on the
        /// calling thread.
        /// </summary>
        private class Function : IJSFunction
        {
            private readonly Func<object[], object[]> body;

            public Function(Func<object[], object[]> body)
            {
                this.body = body;
            }

            public object[] doExecuteClosure(object[] args, bool runAsync = true) => body(args);
        }

        private static PollingScript instance;
        /// <summary>
        /// Counts calls to the prepare function. It is read and written under the instance's lock,
        /// which WaitForPrepare also waits on.
        /// </summary>
        private int prepareCalls;
        /// <summary>
        /// The table the jobs function hands out next. It is swapped for an empty table when taken,
        /// so each offer is delivered once and a later call gets no jobs.
        /// </summary>
        private LuaTable offered = new LuaTable();
        /// <summary>
        /// One entry per reported job: true for the success function and false for the error one,
        /// with the dictionary the loop passed as the first argument.
        /// </summary>
        public readonly BlockingCollection<Tuple<bool, Dictionary<string, string>>> Outcomes = new BlockingCollection<Tuple<bool, Dictionary<string, string>>>();

        public static PollingScript Start()
        {
            if (instance == null)
            {
                instance = new PollingScript();
                // The four functions are passed in the order prepare, jobs, success, error. The
                // prepare and jobs functions lock the instance, the same monitor that
                // WaitForPrepare waits on.
                DownloadUtil.BinaryThreadInit(
                    new Function(args => { lock (instance) { instance.prepareCalls++; Monitor.PulseAll(instance); } return null; }),
                    new Function(args => { lock (instance) { LuaTable jobs = instance.offered; instance.offered = new LuaTable(); return new object[] { jobs }; } }),
                    new Function(args => { instance.Outcomes.Add(Tuple.Create(true, (Dictionary<string, string>)args[0])); return null; }),
                    new Function(args => { instance.Outcomes.Add(Tuple.Create(false, (Dictionary<string, string>)args[0])); return null; }));
                // Waiting for the first prepare call means the loop is up and waiting before any
                // test offers jobs.
                instance.WaitForPrepare(1);
            }
            return instance;
        }

        public int PrepareCalls
        {
            get { lock (this) return prepareCalls; }
        }

        /// <summary>
        /// Waits under the lock until prepareCalls reaches count, recomputing the time left after
        /// each wake, since every prepare call pulses. It returns false once the deadline passes.
        /// </summary>
        public bool WaitForPrepare(int count, int timeoutMs = 30000)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (this)
            {
                while (prepareCalls < count)
                {
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return false;
                    Monitor.Wait(this, left);
                }
                return true;
            }
        }

        public void Offer(LuaTable jobs)
        {
            // Null is allowed, and it is handed to the loop as the job list.
            lock (this) offered = jobs;
        }

        /// <summary>
        /// Offers the jobs, lets the loop take them and waits for one outcome a job.
        /// </summary>
        public List<Tuple<bool, Dictionary<string, string>>> Run(params LuaTable[] jobs) => Run(jobs.Length, jobs);

        /// <summary>
        /// Offers the jobs, lets the loop take them and waits for the given number of outcomes.
        /// </summary>
        public List<Tuple<bool, Dictionary<string, string>>> Run(int outcomeCount, params LuaTable[] jobs)
        {
            // The jobs are placed as entries of one table, which the loop takes whole.
            LuaTable table = new LuaTable();
            foreach (LuaTable job in jobs) table.Add(job);
            Offer(table);
            // The prepare count is read before waking the loop, so one more prepare call
            // afterwards shows that the loop finished these jobs and went round again.
            int prepared = PrepareCalls;
            PollingUtility.notifyToProcessJobs();
            List<Tuple<bool, Dictionary<string, string>>> outcomes = new List<Tuple<bool, Dictionary<string, string>>>();
            for (int i = 0; i < outcomeCount; i++)
            {
                // Each outcome is awaited for up to 30 seconds, and outcomes are kept in arrival
                // order.
                Assert.True(Outcomes.TryTake(out Tuple<bool, Dictionary<string, string>> outcome, 30000), "no outcome came");
                outcomes.Add(outcome);
            }
            Assert.True(WaitForPrepare(prepared + 1), "the loop did not go round again");
            return outcomes;
        }

        /// <summary>
        /// Builds a job for url whose params hold payload.d.syncobjects with the one sync object.
        /// The job also has an X-Job header, blob id 7, blob name image and a 60000 network
        /// timeout.
        /// </summary>
        public static LuaTable Job(string url, string state, string requestType, LuaTable syncObject)
        {
            LuaTable syncObjects = new LuaTable();
            syncObjects.Add(syncObject);
            LuaTable d = new LuaTable();
            d.setTable("syncobjects", syncObjects);
            LuaTable field = new LuaTable();
            field.setTable("d", d);
            LuaTable parameters = new LuaTable();
            parameters.setTable("payload", field);
            LuaTable headers = new LuaTable();
            headers.setTable("X-Job", "on demand");

            LuaTable job = new LuaTable();
            job.setTable("url", url);
            job.setTable("blobid", "7");
            job.setTable("blobname", "image");
            job.setTable("requestState", state);
            job.setTable("requestType", requestType);
            job.setTable("networktimeout", "60000");
            job.setTable("httpheaders", headers);
            job.setTable("params", parameters);
            return job;
        }
    }

    public class JobPollingTests
    {
        private static LuaTable syncObject(string filePath)
        {
            LuaTable record = new LuaTable();
            record.setTable("id", "r1");
            // With no filePath, the sync object holds only its id.
            if (filePath != null) record.setTable("filePath", filePath);
            return record;
        }

        /// <summary>
        /// The form field "payload" of a posted body, parsed.
        /// </summary>
        private static JsonNode postedPayload(SyncServer.Request request)
        {
            // The saved body is a form. Pairs are split on &, each pair on its first = only, and
            // the payload value is unescaped before parsing; Single fails unless exactly one
            // payload field is present.
            string form = File.ReadAllText(request.BodyFile);
            string value = form.Split('&').Select(pair => pair.Split('=', 2)).Single(pair => pair[0] == "payload")[1];
            return JsonNode.Parse(Uri.UnescapeDataString(value));
        }

        [Fact]
        public void UploadJobPostsTheFileAsBase64AndJobsWithoutAFileFailAlone()
        {
            using (LocalFolder local = new LocalFolder())
            using (SyncServer server = new SyncServer(Path.Combine(local.Path, "server")))
            {
                PollingScript script = PollingScript.Start();
                string file = Path.Combine(local.Path, "upload.bin");
                File.WriteAllBytes(file, new byte[] { 0, 1, 2, 250 });

                LuaTable withoutD = PollingScript.Job(server.BaseUrl + "upload", "74", "false", syncObject(file));
                ((LuaTable)((LuaTable)withoutD["params"])["payload"]).Remove("d");
                LuaTable withoutUrl = PollingScript.Job(server.BaseUrl + "upload", "74", "false", syncObject(file));
                withoutUrl.Remove("url");
                // A job table without its URL is skipped; the others each give one outcome.
                List<Tuple<bool, Dictionary<string, string>>> outcomes = script.Run(4,
                    PollingScript.Job(server.BaseUrl + "upload", "74", "false", syncObject(Path.Combine(local.Path, "absent.bin"))),
                    PollingScript.Job(server.BaseUrl + "upload", "74", "false", syncObject(null)),
                    withoutD,
                    withoutUrl,
                    PollingScript.Job(server.BaseUrl + "upload", "74", "false", syncObject(file)));
                // The test relies on outcomes arriving in job order. Index 2 is the job without d;
                // once it is removed, the absent file, the missing filePath and the good upload
                // follow.
                Assert.False(outcomes[2].Item1);
                Assert.Equal("0", outcomes[2].Item2["statusCode"]);
                Assert.Contains("could not be prepared", outcomes[2].Item2["errorResponse"]);
                outcomes.RemoveAt(2);
                Assert.False(outcomes[0].Item1);
                Assert.Equal("0", outcomes[0].Item2["statusCode"]);
                Assert.Contains("No content found in the file", outcomes[0].Item2["errorResponse"]);
                Assert.False(outcomes[1].Item1);
                Assert.Equal("0", outcomes[1].Item2["statusCode"]);
                Assert.Contains("filePath param Not send", outcomes[1].Item2["errorResponse"]);

                Tuple<bool, Dictionary<string, string>> outcome = outcomes[2];
                Assert.True(outcome.Item1);
                Assert.Equal("7", outcome.Item2["blobid"]);
                Assert.Equal("74", outcome.Item2["requestState"]);
                Assert.Equal("200", outcome.Item2["statusCode"]);
                // The good upload succeeds with status 200 and echoes the job's blob id and
                // request state.
                Assert.Equal("{\"opstatus\":0,\"httpStatusCode\":200}", outcome.Item2["results"]);

                // Only the good upload reached the server, so the failed jobs posted nothing. Its
                // record carries the file's base64 under the blob name image, and filePath is
                // taken out.
                SyncServer.Request posted = server.Received().Single();
                Assert.Equal("on demand", posted.Headers["X-Job"]);
                JsonNode record = postedPayload(posted)["d"]["syncobjects"][0];
                Assert.Equal(Convert.ToBase64String(new byte[] { 0, 1, 2, 250 }), (string)record["image"]);
                Assert.Null(record["filePath"]);
            }
        }

        [Fact]
        public void DeleteAndDownloadJobsPostTheirParams()
        {
            using (LocalFolder local = new LocalFolder())
            using (SyncServer server = new SyncServer(Path.Combine(local.Path, "server")))
            {
                PollingScript script = PollingScript.Start();
                List<Tuple<bool, Dictionary<string, string>>> outcomes = script.Run(
                    PollingScript.Job(server.BaseUrl + "delete", "202", "false", syncObject(null)),
                    PollingScript.Job(server.BaseUrl + "download", "64", "true", syncObject(null)));

                Assert.True(outcomes.All(outcome => outcome.Item1));
                Assert.Equal(new[] { "202", "64" }, outcomes.Select(outcome => outcome.Item2["requestState"]));
                Assert.Equal(new[] { "/delete", "/download" }, server.Received().Select(request => request.Path));
                // The delete job posts its sync object with image set to an empty string, and the
                // download job posts the payload unchanged.
                JsonNode deleted = Assert.Single(postedPayload(server.Received()[0])["d"]["syncobjects"].AsArray());
                Assert.Equal("", (string)deleted["image"]);
                Assert.Equal("{\"d\":{\"syncobjects\":[{\"id\":\"r1\"}]}}", postedPayload(server.Received()[1]).ToJsonString());
                Assert.Equal("{\"opstatus\":0,\"httpStatusCode\":200}", outcomes[1].Item2["results"]);
            }
        }

        [Fact]
        public void FailedJobsGiveTheErrorCallbackAndAnEmptyTableWaits()
        {
            using (LocalFolder local = new LocalFolder())
            using (SyncServer server = new SyncServer(Path.Combine(local.Path, "server")))
            {
                PollingScript script = PollingScript.Start();
                // A file where the server keeps bodies makes it answer 500.
                File.WriteAllText(Path.Combine(server.Folder, "received"), "");
                // The first job gets the server's 500. The second goes to a free port with no
                // listener and fails with status 0; both report a non-empty error response.
                List<Tuple<bool, Dictionary<string, string>>> outcomes = script.Run(
                    PollingScript.Job(server.BaseUrl + "failing", "64", "true", syncObject(null)),
                    PollingScript.Job("http://127.0.0.1:" + SyncServer.FreePort() + "/nobody", "64", "true", syncObject(null)));
                Assert.False(outcomes[0].Item1);
                Assert.Equal("500", outcomes[0].Item2["statusCode"]);
                Assert.False(string.IsNullOrEmpty(outcomes[0].Item2["errorResponse"]));
                Assert.False(outcomes[1].Item1);
                Assert.Equal("0", outcomes[1].Item2["statusCode"]);
                Assert.False(string.IsNullOrEmpty(outcomes[1].Item2["errorResponse"]));

                // The last Run left an empty table offered, so this wake finds no jobs and the
                // loop must not call prepare within 500 ms. notifyToPrepareJobs then brings it
                // round.
                int prepared = script.PrepareCalls;
                PollingUtility.notifyToProcessJobs();
                Assert.False(script.WaitForPrepare(prepared + 1, 500), "an empty table did not make the loop wait");
                PollingUtility.notifyToPrepareJobs();
                Assert.True(script.WaitForPrepare(prepared + 1));

                // A null job list waits the same way.
                script.Offer(null);
                PollingUtility.notifyToProcessJobs();
                Assert.False(script.WaitForPrepare(prepared + 2, 500), "a null job list did not make the loop wait");
                PollingUtility.notifyToPrepareJobs();
                Assert.True(script.WaitForPrepare(prepared + 2));
            }
        }
    }
}
