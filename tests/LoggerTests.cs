/*
 * Drives the logger through its native facade, configured with LoggerConfig objects, and through
 * its script facade, configured with nested dictionaries. It checks what reaches the console, the
 * rotating log files under a temporary local folder, and a local HTTP server stub. Output appears
 * some time after the logging call, so every check polls through Wait.Until,
 * ConsoleCapture.WaitFor or server.WaitForRequests rather than reading once. Facade state is
 * static and outlives each test, so each test first deactivates persistors and flushes, through
 * config() or directly, before setting its own configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxsaRix.Core;
using Logger.Core;
using Logger.UserHelperClasses;
using Stubs;
using Xunit;
using static IxsaRix.Constants.Loglevel;

namespace Tests
{
    public class LoggerTests
    {
        private static string[] logFiles(string localFolder)
        {
            string folder = Path.Combine(localFolder, "IxsaRix");
            // Looks only in the IxsaRix subfolder, for names matching LordevelLogs*.log. When the
            // folder does not exist yet it returns an empty array, so callers can poll before the
            // first file is created without catching DirectoryNotFoundException.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "LordevelLogs*.log") : new string[0];
        }

        private static string readShared(string path)
        {
            // FileShare.ReadWrite | FileShare.Delete lets this open succeed while the logger still
            // holds the file for writing, and lets the logger rotate or delete the file while the
            // read is in progress.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
        }

        private static string allLogLines(string localFolder)
        {
            try
            {
                // Joins every current file in the order GetFiles returns them, so a search for a
                // line succeeds whichever file it landed in.
                return string.Join("\n", logFiles(localFolder).Select(readShared));
            }
            catch (IOException)
            {
                // A file removed by rotation between listing and opening throws an IOException;
                // returning an empty string makes the polling caller simply try again.
                return "";
            }
        }

        /// <summary>
        /// The server stub stores each request body in the file named by BodyFile, so reading that
        /// file gives the posted batch text.
        /// </summary>
        private static string body(SyncServer.Request request) => File.ReadAllText(request.BodyFile);

        /// <summary>
        /// Each statement carries 200 characters, so 30 statements come to several KB, far past the
        /// 1024-byte file limit the rotation tests set, and rotation has to happen more than once.
        /// </summary>
        private static readonly string filler = new string('x', 200);

        /// <summary>
        /// Waits until exactly two log files stand and the newest lines in them end with the text
        /// (the newer file may be empty just after a rotation); gives their contents, older first.
        /// </summary>
        private static string[] waitForTwoFilesEndingWith(string localFolder, string text)
        {
            // Stays null until a listing succeeds. The predicate refills it on every poll, so the
            // returned value comes from the poll that passed.
            string[] contents = null;
            Wait.Until(() =>
            {
                try
                {
                    // Sorted ordinally by file name without extension, so the order depends
                    // neither on culture nor on the order GetFiles returns.
                    contents = logFiles(localFolder).OrderBy(Path.GetFileNameWithoutExtension, StringComparer.Ordinal).Select(readShared).ToArray();
                }
                catch (IOException)
                {
                    // Rotation can delete a file between listing and reading; returning false
                    // makes Wait.Until poll again instead of failing.
                    return false;
                }
                // The last non-empty content is checked because a just-rotated newer file may
                // still be empty. For ["...batch 29 xxx...\n", ""], the first entry is checked and
                // passes. If both entries are empty, ?. yields null and == true turns that into
                // false.
                return contents.Length == 2 && contents.LastOrDefault(content => content.Length > 0)?.TrimEnd().EndsWith(text) == true;
            }, "two log files, the newest lines ending with '" + text + "'");
            return contents;
        }

        /// <summary>
        /// Under a file persistor of at most 1024 bytes and 2 files: 30 statements of about 200 bytes
        /// in one flush, then one more in a second flush.
        /// </summary>
        private static void logBatchesThroughRotation(string localFolder, Action<string> logInfo, Action flush)
        {
            // Thirty statements with no flush between them all reach the persistor in one batch,
            // so rotation must happen while that single batch is written.
            for (int i = 0; i < 30; i++)
            {
                logInfo("batch " + i + " " + filler);
            }
            flush();
            string[] contents = waitForTwoFilesEndingWith(localFolder, "batch 29 " + filler);
            // Takes the longest line plus its newline, because a file may overshoot the limit by
            // less than one line. With 200-character filler and a prefix of about 40 characters,
            // lineLength is about 241, so each file must stay under about 1265 bytes.
            int lineLength = contents.SelectMany(content => content.Split('\n')).Max(line => line.Length) + 1;
            Assert.All(contents, content => Assert.True(content.Length < 1024 + lineLength, "a log file is past its limit"));

            // A single statement in a new flush must still land after the rotations, with exactly
            // two files remaining.
            logInfo("after the batch");
            flush();
            waitForTwoFilesEndingWith(localFolder, "after the batch");
        }

        private static LoggerConfig config(LogLevel level, int persistors)
        {
            // Statements other parts left in the accumulator are flushed to no persistor.
            LordevelNativeFacade.deactivatePersistors(7);
            LordevelNativeFacade.flush();
            // Sets only the app info, the filter level and the persistor list. The persistors
            // value goes straight into ActivatedPersistorList, and tests add limits, formats and
            // persistor configs to the returned object.
            return new LoggerConfig { AppID = "app", AppVersion = "1.0", LoggerLevel = level, ActivatedPersistorList = persistors };
        }

        [Fact]
        public void NativeFacadePrintsWarningsAndErrorsAtWarnLevel()
        {
            using (ConsoleCapture console = new ConsoleCapture())
            {
                LoggerConfig warnConfig = config(LogLevel.WARN, 2);
                // Both limits are out of range. The facade reports each one with its error code on
                // the console (awaited below) and still builds the logger.
                warnConfig.BytesLimit = 50;
                warnConfig.StatementsLimit = 0;
                LordevelNativeFacade logger = new LordevelNativeFacade("app", warnConfig);
                console.WaitFor("[Error Code:107][INVALID BYTES LIMIT][Value 50 Not Supported]");
                console.WaitFor("[Error Code:108][INVALID STATEMENTS LIMIT][Value 0 Not Supported]");
                // An activation code the facade doesn't accept is reported on the console rather
                // than thrown.
                LordevelNativeFacade.activatePersistors(8);
                console.WaitFor("Activation code passed is not a valid one");
                logger.logWarning("");
                logger.logWarning("native warning");
                logger.logInfo("native info");
                logger.logError("native error");
                // Statements print in order, so once the error, logged last, shows on the console,
                // the warning and the filtered info before it have been handled too.
                console.WaitFor("native error");

                // INFO is below the configured WARN level and is filtered out.
                Assert.DoesNotContain("native info", console.Text);
                // Each line starts with the facade's name, then AppID and AppVersion, then the
                // time in UTC and the level, each in brackets. (?m) lets ^ and $ match at every
                // console line.
                Assert.Matches(@"(?m)^\[app\]\[app 1\.0\]\[[^\]]+ UTC\]\[WARN\].*native warning$", console.Text);
                Assert.Matches(@"(?m)^\[app\]\[app 1\.0\]\[[^\]]+ UTC\]\[ERROR\].*native error$", console.Text);
            }
        }

        [Fact]
        public void FilePersistorWritesConfiguredLinesAndRotates()
        {
            // The shared file persistor is made before the local folder changes, so a change in the
            // new folder is the work of the new limits.
            LordevelNativeFacade.deactivatePersistors(7);
            using (LocalFolder local = new LocalFolder())
            {
                // Names start with the day, so the older file's name sorts after the newer one's.
                string oldest = Path.Combine(local.Path, "IxsaRix", "LordevelLogs31-12-25 23.59.59.9999999.log");
                string earlier = Path.Combine(local.Path, "IxsaRix", "LordevelLogs01-01-26 00.00.00.0000000.log");
                Directory.CreateDirectory(Path.GetDirectoryName(oldest));
                // These files exist before the logger is created, so the rotator has to deal with
                // files it did not write itself.
                File.WriteAllText(oldest, "oldest line\n");
                File.WriteAllText(earlier, "earlier line\n");
                LoggerConfig fileConfig = config(LogLevel.INFO, 1);
                // The quoted 'stamp:' is a literal in a .NET custom format, so the time appears as
                // stamp: followed by a four-digit year, which is what the pattern below expects.
                fileConfig.TimeFormat = "'stamp:'yyyy";
                // The limits are high enough that only the explicit flush sends the statements on.
                fileConfig.BytesLimit = 100000;
                fileConfig.StatementsLimit = 100;
                fileConfig.addPersistor(new FilePersistorConfig { MaxFileSize = 1024, MaxNumberOfLogFiles = 2 });
                LordevelNativeFacade logger = new LordevelNativeFacade("file", fileConfig);
                // The configured rotator keeps room for one new file and goes on writing the other.
                Wait.Until(() => !File.Exists(oldest), "the configured rotator to trim the oldest file");

                logger.logInfo("first line");
                logger.logWarning("second line");
                LordevelNativeFacade.flush();
                // Searches all files, since the wait makes no assumption about which file received
                // the lines.
                Wait.Until(() => allLogLines(local.Path).Contains("second line"), "the flushed lines in the log file");
                // The first line sits in the pre-existing earlier file, which shows the rotator
                // appended to it instead of starting a new file.
                Assert.Matches(@"(?m)^\[file\]\[app 1\.0\]\[stamp:\d{4} UTC\]\[INFO\].*first line$", readShared(earlier));

                // One statement past the limit rotates once; the file written until then stays.
                logger.logInfo(new string('y', 1100));
                LordevelNativeFacade.flush();
                // A 1100-character statement alone is past MaxFileSize 1024, so afterwards two
                // files stand: earlier and a new one.
                waitForTwoFilesEndingWith(local.Path, new string('y', 1100));
                // Starting a new file does not remove the file written until then.
                Assert.Contains("second line", readShared(earlier));

                logBatchesThroughRotation(local.Path, message => logger.logInfo(message), LordevelNativeFacade.flush);
                // Further rotations during the batches, with at most two files kept, removed the
                // file that held the first line.
                Assert.DoesNotContain("first line", allLogLines(local.Path));
            }
        }

        [Fact]
        public void ScriptFacadeFileLoggingRotatesBesideConsoleAndNetwork()
        {
            // Performs the same reset config() does, before the script facade replaces the
            // configuration.
            LordevelNativeFacade.deactivatePersistors(7);
            LordevelNativeFacade.flush();
            using (LocalFolder local = new LocalFolder())
            using (SyncServer server = new SyncServer(Path.Combine(local.Path, "server")))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                // Persistor entries are dictionaries with a numeric type and a properties
                // dictionary. The third entry has a null type; setConfig reports it on the
                // console, and the other two entries still take effect.
                LordevelJSFacade.setConfig(new Dictionary<object, object>
                {
                    { "logFilterConfig", new Dictionary<object, object> { { "logLevel", 4 } } },
                    { "accumulatorConfig", new Dictionary<object, object> { { "bytesLimit", 100000 }, { "statementsLimit", 100 } } },
                    { "activatedPersistorList", 7 },
                    { "persistors", new List<object>
                        {
                            new Dictionary<object, object> { { "type", 1 }, { "properties", new Dictionary<object, object> { { "maxFileSize", 1024 }, { "maxNumberOfLogFiles", 2 } } } },
                            new Dictionary<object, object> { { "type", 4 }, { "properties", new Dictionary<object, object> { { "URL", server.BaseUrl + "logs" } } } },
                            new Dictionary<object, object> { { "type", null } }
                        }
                    }
                });
                console.WaitFor("Exception in setting persistor config: INAVLID_PERSISTER_TYPE");
                // The file persistor creates a file in the new local folder on its own, before
                // anything is logged.
                Wait.Until(() => logFiles(local.Path).Length > 0, "the rotator to open a file in the local folder");
                LordevelJSFacade logger = new LordevelJSFacade("js");

                // Script statements are dictionaries whose "message" key holds the text.
                logBatchesThroughRotation(local.Path, message => logger.logInfo(new Dictionary<object, object> { { "message", message } }), LordevelJSFacade.flush);
                // The same statements also reach the console.
                console.WaitFor("after the batch");
                // logBatchesThroughRotation flushes twice, giving one POST per flush. The first
                // POST carries the whole batch of thirty, so it contains batch 29.
                Assert.True(server.WaitForRequests(2));
                Assert.Contains("batch 29 ", body(server.Received()[0]));
            }
        }

        [Fact]
        public void NetworkPersistorPostsBatchesAndResendsArchivedOnes()
        {
            using (LocalFolder local = new LocalFolder())
            using (SyncServer server = new SyncServer(Path.Combine(local.Path, "server")))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                LoggerConfig networkConfig = config(LogLevel.INFO, 4);
                networkConfig.addPersistor(new NetworkPersistorConfig { Url = server.BaseUrl + "logs" });
                // The token is set through the script facade but is sent in the
                // X-Lordevel-Authorization header of requests made for the native logger, so it is
                // shared state.
                LordevelJSFacade.setClaimsToken("token");
                LordevelNativeFacade logger = new LordevelNativeFacade("net", networkConfig);
                logger.logInfo("batch one a");
                logger.logInfo("batch one b");
                LordevelNativeFacade.flush();
                Assert.True(server.WaitForRequests(1));
                SyncServer.Request first = server.Received()[0];
                Assert.Equal("POST", first.Method);
                Assert.Equal("token", first.Headers["X-Lordevel-Authorization"]);
                // The body holds one line per statement, in logging order; the empty entry after
                // the last newline is dropped.
                string[] lines = body(first).Split('\n', StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("batch one a", lines[0]);
                Assert.EndsWith("batch one b", lines[1]);

                // Points the persistor at a port from SyncServer.FreePort where nothing answers,
                // so the next flush fails and the console shows Response failure.
                LordevelNativeFacade.setPersisterConfig(new NetworkPersistorConfig { Url = "http://127.0.0.1:" + SyncServer.FreePort() + "/logs" });
                logger.logInfo("lost batch");
                LordevelNativeFacade.flush();
                console.WaitFor("Response failure");
                // Switches back to the live server. The next flush posts batch three and also
                // sends the lost batch again, making three requests in all; their order is not
                // checked.
                LordevelNativeFacade.setPersisterConfig(new NetworkPersistorConfig { Url = server.BaseUrl + "logs" });
                logger.logInfo("batch three");
                LordevelNativeFacade.flush();
                Assert.True(server.WaitForRequests(3));
                List<string> bodies = server.Received().Select(body).ToList();
                Assert.Contains(bodies, b => b.Contains("batch three"));
                Assert.Contains(bodies, b => b.Contains("lost batch"));
            }
        }

        [Fact]
        public void ScriptFacadeConfiguresLevelsAndPersistorsFromDictionaries()
        {
            using (LocalFolder local = new LocalFolder())
            using (SyncServer server = new SyncServer(Path.Combine(local.Path, "server")))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                LordevelNativeFacade.deactivatePersistors(7);
                // The configuration includes app info, a formatter time format and zone, and a
                // statements limit of 2, so the accumulator forwards a batch as soon as it holds
                // two statements.
                LordevelJSFacade.setConfig(new Dictionary<object, object>
                {
                    { "appInfo", new Dictionary<object, object> { { "appID", "script" }, { "appVersion", "2.0" } } },
                    { "logFilterConfig", new Dictionary<object, object> { { "logLevel", 8 } } },
                    { "accumulatorConfig", new Dictionary<object, object> { { "bytesLimit", 5120 }, { "statementsLimit", 2 } } },
                    { "formatterConfig", new Dictionary<object, object> { { "timeFormat", "'js:'yyyy" }, { "timeZone", "UTC" } } },
                    { "activatedPersistorList", 6 },
                    { "persistors", new List<object>
                        {
                            new Dictionary<object, object> { { "type", 4 }, { "properties", new Dictionary<object, object> { { "URL", server.BaseUrl + "logs" } } } }
                        }
                    }
                });
                LordevelJSFacade logger = new LordevelJSFacade("js");
                Dictionary<object, object> info = new Dictionary<object, object> { { "message", "script info" } };
                logger.logInfo(info);
                // logInfo writes the thread info into the caller's own dictionary.
                Assert.Equal("JSThread", info["threadInfo"]);
                logger.logWarning(new Dictionary<object, object> { { "message", "script warning" } });
                logger.logError(new Dictionary<object, object> { { "message", "script error" } });

                // The statements limit of 2 flushes the batch without a call to flush.
                Assert.True(server.WaitForRequests(1));
                string posted = body(server.Received()[0]);
                Assert.Contains("script warning", posted);
                // The info statement is below the configured level, so the first batch of two
                // holds the warning and the error.
                Assert.DoesNotContain("script info", posted);
                console.WaitFor("script error");
                // Script lines carry an empty bracket and then the thread info after the level.
                Assert.Matches(@"(?m)^\[js\]\[script 2\.0\]\[js:\d{4} UTC\]\[WARN\]\[\]\[JSThread\].*script warning$", console.Text);

                // Level 2 is accepted; 3 is not, and the level stays at 2.
                LordevelJSFacade.setLogLevel(2);
                Assert.Equal(2, LordevelJSFacade.getLogLevel());
                LordevelJSFacade.setLogLevel(3);
                Assert.Equal(2, LordevelJSFacade.getLogLevel());

                // After this call, the two errors reach the server as the second batch, through
                // the statements limit, but no longer appear on the console.
                LordevelJSFacade.deactivatePersistors(2);
                logger.logError(new Dictionary<object, object> { { "message", "after console off" } });
                logger.logError(new Dictionary<object, object> { { "message", "second after console off" } });
                Assert.True(server.WaitForRequests(2));
                Assert.Contains("after console off", body(server.Received()[1]));
                Assert.DoesNotContain("after console off", console.Text);
            }
        }

        [Fact]
        public void ServerLevelNameSetsLevelAndNetworkPersistor()
        {
            using (LocalFolder local = new LocalFolder())
            using (SyncServer server = new SyncServer(Path.Combine(local.Path, "server")))
            {
                // Starts with no persistor active and level ERROR, so only the call below turns on
                // both the DEBUG level and the network persistor.
                LoggerConfig networkConfig = config(LogLevel.ERROR, 0);
                networkConfig.addPersistor(new NetworkPersistorConfig { Url = server.BaseUrl + "logs" });
                LordevelNativeFacade logger = new LordevelNativeFacade("level", networkConfig);

                LordevelNativeFacade.setLogLevelAndActivateNetworkPersister("debug");
                // The lowercase name "debug" maps to LogLevel.DEBUG.
                Assert.Equal((int)LogLevel.DEBUG, LordevelNativeFacade.getLogLevel());
                logger.logDebug("debug reaches the server");
                LordevelNativeFacade.flush();
                Assert.True(server.WaitForRequests(1));
                Assert.Contains("debug reaches the server", body(server.Received()[0]));

                // An unknown name changes nothing.
                LordevelNativeFacade.setLogLevelAndActivateNetworkPersister("nonsense");
                Assert.Equal((int)LogLevel.DEBUG, LordevelNativeFacade.getLogLevel());

                // "OFF" sets the level to NONE and turns the network persistor off.
                LordevelNativeFacade.setLogLevelAndActivateNetworkPersister("OFF");
                Assert.Equal((int)LogLevel.NONE, LordevelNativeFacade.getLogLevel());
                // Raises the level back by hand, so that only the inactive persistor keeps the
                // next error from reaching the server.
                LordevelNativeFacade.setLogLevel(LogLevel.DEBUG);
                logger.logError("not sent once the persistor is off");
                // Flushed while the persistor is off, so this statement is dropped rather than
                // held for later.
                LordevelNativeFacade.flush();
                logger.logDebug("marker");
                // Activating the network persistor directly, rather than through a level name,
                // brings sending back; the next flush makes the second request.
                LordevelNativeFacade.activatePersistors(4);
                logger.logDebug("sent again");
                LordevelNativeFacade.flush();
                Assert.True(server.WaitForRequests(2));
                // No request carried the statement that was flushed while the persistor was off.
                Assert.DoesNotContain("not sent", string.Join("\n", server.Received().Select(body)));
            }
        }
    }
}
