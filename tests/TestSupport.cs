/*
 * Helpers for tests that wait on the work of other threads. Wait.Until polls a condition every 20
 * ms and fails an assertion once the deadline passes. LocalFolder makes a temporary folder and
 * publishes its path through an environment variable; on dispose it clears the variable and
 * deletes the folder. ConsoleCapture puts itself in place of Console.Out and collects text under a
 * lock, so a test can wait for a piece of output before the previous writer is restored.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Waits with a generous timeout for what other threads make true.
    /// </summary>
    public static class Wait
    {
        public static void Until(Func<bool> condition, string what, int timeoutMs = 30000)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // The condition is checked before the deadline, so one that already holds returns at
            // once; the default 30000 ms allows about 1500 polls.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// A temporary folder of the test's own, made the local folder of the storage stand-in.
    /// </summary>
    public sealed class LocalFolder : IDisposable
    {
        public readonly string Path = Directory.CreateTempSubdirectory("libraries-test-").FullName;

        public LocalFolder()
        {
            // The variable is process-wide, so two LocalFolders alive at once both see the later
            // path.
            Environment.SetEnvironmentVariable(Windows.Storage.ApplicationData.LOCAL_FOLDER_SETTING, Path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Windows.Storage.ApplicationData.LOCAL_FOLDER_SETTING, null);
            // Failures to delete, such as files still held open, are ignored so that cleanup never
            // fails a test.
            try { Directory.Delete(Path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Takes what is written to standard output while it is alive.
    /// </summary>
    public sealed class ConsoleCapture : TextWriter, IDisposable
    {
        private readonly StringBuilder text = new StringBuilder();
        /// <summary>
        /// Captured at construction and put back on dispose, so nested captures must be disposed in
        /// reverse order.
        /// </summary>
        private readonly TextWriter original = Console.Out;

        public ConsoleCapture()
        {
            Console.SetOut(this);
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            // Writes can come from other threads while Text is being read.
            lock (text) text.Append(value);
        }

        public override void Write(string value)
        {
            lock (text) text.Append(value);
        }

        public string Text
        {
            get { lock (text) return text.ToString(); }
        }

        public void WaitFor(string part)
        {
            Wait.Until(() => Text.Contains(part), "'" + part + "' on standard output");
        }

        protected override void Dispose(bool disposing)
        {
            Console.SetOut(original);
            base.Dispose(disposing);
        }
    }
}
