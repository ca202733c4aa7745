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
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "LordevelLogs*.log") : new string[0];
        }

        private static string readShared(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
        }

        private static string allLogLines(string localFolder)
        {
            try
            {
                return string.Join("\n", logFiles(localFolder).Select(readShared));
            }
            catch (IOException)
            {
                return "";
            }
        }

        private static string body(SyncServer.Request request) => File.ReadAllText(request.BodyFile);

        private static LoggerConfig config(LogLevel level, int persistors)
        {
            LordevelNativeFacade.deactivatePersistors(7);
            return new LoggerConfig { AppID = "app", AppVersion = "1.0", LoggerLevel = level, ActivatedPersistorList = persistors };
        }

        [Fact]
        public void NativeFacadePrintsWarningsAndErrorsAtWarnLevel()
        {
            using (ConsoleCapture console = new ConsoleCapture())
            {
                LordevelNativeFacade logger = new LordevelNativeFacade("app", config(LogLevel.WARN, 2));
                logger.logWarning("");
                logger.logWarning("native warning");
                logger.logInfo("native info");
                logger.logError("native error");
                console.WaitFor("native error");

                Assert.DoesNotContain("native info", console.Text);
                Assert.Matches(@"(?m)^\[app\]\[app 1\.0\]\[[^\]]+ UTC\]\[WARN\].*native warning$", console.Text);
                Assert.Matches(@"(?m)^\[app\]\[app 1\.0\]\[[^\]]+ UTC\]\[ERROR\].*native error$", console.Text);
            }
        }

        [Fact]
        public void FilePersistorWritesConfiguredLinesAndRotates()
        {
            // The shared file persistor is made before the local folder changes, so the file that
            // appears in the new folder is the one the new limits opened.
            LordevelNativeFacade.deactivatePersistors(7);
            using (LocalFolder local = new LocalFolder())
            {
                LoggerConfig fileConfig = config(LogLevel.INFO, 1);
                fileConfig.TimeFormat = "'stamp:'yyyy";
                fileConfig.addPersistor(new FilePersistorConfig { MaxFileSize = 1024, MaxNumberOfLogFiles = 2 });
                LordevelNativeFacade logger = new LordevelNativeFacade("file", fileConfig);
                Wait.Until(() => logFiles(local.Path).Length > 0, "the rotator to open a file in the local folder");

                logger.logInfo("first line");
                logger.logWarning("second line");
                LordevelNativeFacade.flush();
                Wait.Until(() => allLogLines(local.Path).Contains("second line"), "the flushed lines in the log file");
                Assert.Matches(@"(?m)^\[file\]\[app 1\.0\]\[stamp:\d{4} UTC\]\[INFO\].*first line$", allLogLines(local.Path));

                // Rounds of about one file each: the rotator names files by the millisecond, so
                // rotations are kept apart.
                for (int round = 0; round < 4; round++)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        logger.logInfo("filler " + round + "-" + i + " " + new string('x', 80));
                    }
                    LordevelNativeFacade.flush();
                    Wait.Until(() => allLogLines(local.Path).Contains("filler " + round + "-3 "), "round " + round + " in the log files");
                }
                Wait.Until(() => logFiles(local.Path).Length <= 2, "rotation to leave at most 2 files");
                Assert.DoesNotContain("first line", allLogLines(local.Path));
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
                LordevelJSFacade.setClaimsToken("token");
                LordevelNativeFacade logger = new LordevelNativeFacade("net", networkConfig);
                logger.logInfo("batch one a");
                logger.logInfo("batch one b");
                LordevelNativeFacade.flush();
                Assert.True(server.WaitForRequests(1));
                SyncServer.Request first = server.Received()[0];
                Assert.Equal("POST", first.Method);
                Assert.Equal("token", first.Headers["X-Lordevel-Authorization"]);
                string[] lines = body(first).Split('\n', StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("batch one a", lines[0]);
                Assert.EndsWith("batch one b", lines[1]);

                LordevelNativeFacade.setPersisterConfig(new NetworkPersistorConfig { Url = "http://127.0.0.1:" + SyncServer.FreePort() + "/logs" });
                logger.logInfo("lost batch");
                LordevelNativeFacade.flush();
                console.WaitFor("Response failure");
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
                Assert.Equal("JSThread", info["threadInfo"]);
                logger.logWarning(new Dictionary<object, object> { { "message", "script warning" } });
                logger.logError(new Dictionary<object, object> { { "message", "script error" } });

                // The statements limit of 2 flushes the batch without a call to flush.
                Assert.True(server.WaitForRequests(1));
                string posted = body(server.Received()[0]);
                Assert.Contains("script warning", posted);
                Assert.DoesNotContain("script info", posted);
                console.WaitFor("script error");
                Assert.Matches(@"(?m)^\[js\]\[script 2\.0\]\[js:\d{4} UTC\]\[WARN\]\[\]\[JSThread\].*script warning$", console.Text);

                LordevelJSFacade.setLogLevel(2);
                Assert.Equal(2, LordevelJSFacade.getLogLevel());
                LordevelJSFacade.setLogLevel(3);
                Assert.Equal(2, LordevelJSFacade.getLogLevel());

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
                LoggerConfig networkConfig = config(LogLevel.ERROR, 0);
                networkConfig.addPersistor(new NetworkPersistorConfig { Url = server.BaseUrl + "logs" });
                LordevelNativeFacade logger = new LordevelNativeFacade("level", networkConfig);

                LordevelNativeFacade.setLogLevelAndActivateNetworkPersister("debug");
                Assert.Equal((int)LogLevel.DEBUG, LordevelNativeFacade.getLogLevel());
                logger.logDebug("debug reaches the server");
                LordevelNativeFacade.flush();
                Assert.True(server.WaitForRequests(1));
                Assert.Contains("debug reaches the server", body(server.Received()[0]));

                LordevelNativeFacade.setLogLevelAndActivateNetworkPersister("nonsense");
                Assert.Equal((int)LogLevel.DEBUG, LordevelNativeFacade.getLogLevel());

                LordevelNativeFacade.setLogLevelAndActivateNetworkPersister("OFF");
                Assert.Equal((int)LogLevel.NONE, LordevelNativeFacade.getLogLevel());
                LordevelNativeFacade.setLogLevel(LogLevel.DEBUG);
                logger.logError("not sent once the persistor is off");
                LordevelNativeFacade.flush();
                logger.logDebug("marker");
                LordevelNativeFacade.activatePersistors(4);
                logger.logDebug("sent again");
                LordevelNativeFacade.flush();
                Assert.True(server.WaitForRequests(2));
                Assert.DoesNotContain("not sent", string.Join("\n", server.Received().Select(body)));
            }
        }
    }
}
