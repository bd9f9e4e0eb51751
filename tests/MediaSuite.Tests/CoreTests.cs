/*
 * Checks four shared pieces in isolation: settings read back after a reload, the named-pipe
 * server's message delivery and shutdown, BackgroundThread's hand-back to the caller's context,
 * and command-line parsing. The tests that swap process-wide state, such as the settings file and
 * the synchronization context, put it back in finally blocks. Waits are bounded by timeouts, so a
 * hang shows up as a failed assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using MediaSuite.Core;
using Xunit;

namespace MediaSuite.Tests
{
    public class CoreTests
    {
        [Fact]
        public void SettingReadsBackWithItsTypeAfterReloadAndUnsetGivesDefault()
        {
            // A fresh directory per run keeps runs apart; the whole directory is deleted in
            // finally.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.json");
            string previous = SettingManager.SettingsFile;
            try
            {
                SettingManager.SettingsFile = file;
                SettingProperty count = SettingProperty.Register("TestCount", typeof(int), 1);
                SettingProperty folder = SettingProperty.Register("TestFolder", typeof(string), "none");
                SettingManager.SetSettingValue(count, 3);

                // Assigning the path again is the reload; the type check then proves the value
                // returns as an int, not merely as an equal number.
                SettingManager.SettingsFile = file;
                object value = SettingManager.GetSettingValue(count);
                Assert.IsType<int>(value);
                Assert.Equal(3, (int)value);
                // A setting that was never written gives its registered default.
                Assert.Equal("none", SettingManager.GetSettingValue(folder));
            }
            finally
            {
                SettingManager.SettingsFile = previous;
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }

        /// <summary>
        /// Each call opens one client connection, writes the text as UTF-8 and closes it, failing
        /// if no server answers within 5 seconds.
        /// </summary>
        private static void Send(string name, string text)
        {
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.Out))
            {
                client.Connect(5000);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
                client.Write(bytes, 0, bytes.Length);
            }
        }

        [Fact]
        public void PipeServerRaisesEachClientsTextAndCloseEndsIt()
        {
            // The random suffix keeps the pipe name from clashing with other runs.
            string name = "mstest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            List<string> received = new List<string>();
            NamedPipesServer server = new NamedPipesServer();
            // The handler may run on a server thread, so it adds under the lock and pulses to wake
            // the waiting test thread.
            server.StringMessageReceived += (client, message) =>
            {
                lock (received)
                {
                    received.Add(message);
                    Monitor.PulseAll(received);
                }
            };
            // The server is given the full pipe path, while the client takes only the short name.
            server.PipeName = "\\\\.\\pipe\\" + name;
            server.Start();

            // The '|' and the CR LF inside must arrive as one message, in the order sent.
            Send(name, "video|http://a/\r\nshop");
            Send(name, "settings");
            lock (received)
            {
                // Looping handles one pulse per message; Wait returns false after 5 seconds, which
                // fails the test.
                while (received.Count < 2)
                {
                    Assert.True(Monitor.Wait(received, 5000));
                }
            }
            Assert.Equal(new[] { "video|http://a/\r\nshop", "settings" }, received);

            server.Close();
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.Out))
            {
                // After Close no server listens, so even a short connect must throw.
                Assert.ThrowsAny<Exception>(() => client.Connect(300));
            }
        }

        /// <summary>
        /// Runs posted callbacks on one thread of its own, as a UI thread would.
        /// </summary>
        private class LoopContext : SynchronizationContext
        {
            /// <summary>
            /// Posted callbacks queue here, and the test runs them itself on its own thread,
            /// standing in for the UI thread.
            /// </summary>
            public readonly System.Collections.Concurrent.BlockingCollection<Action> Work = new System.Collections.Concurrent.BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                this.Work.Add(() => d(state));
            }
        }

        [Fact]
        public void BackgroundThreadHandsResultAndErrorToCompletedOnCallersContext()
        {
            LoopContext context = new LoopContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            // Set before the worker is made and run, so Completed is posted to this context.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                int callerThread = Environment.CurrentManagedThreadId;
                ManualResetEventSlim release = new ManualResetEventSlim();
                int workThread = 0;
                int runs = 0;
                List<object> results = new List<object>();
                BackgroundThread worker = new BackgroundThread("test");
                worker.DoWork = (sender, argument) =>
                {
                    workThread = Environment.CurrentManagedThreadId;
                    Interlocked.Increment(ref runs);
                    // Blocking here keeps the worker busy, so the second Run arrives while the
                    // first is still running.
                    release.Wait();
                    if (argument == null)
                    {
                        throw new InvalidOperationException("failed");
                    }
                    return argument;
                };
                worker.Completed = (result, canceled, error) =>
                {
                    results.Add(worker.IsBusy);
                    results.Add(Environment.CurrentManagedThreadId);
                    results.Add(result);
                    results.Add(error);
                };

                worker.Run("done");
                Assert.True(worker.IsBusy);
                // A Run while busy is ignored: runs stays 1 and "ignored" never becomes a result.
                worker.Run("ignored");
                release.Set();
                // Completed runs only when the test runs the posted callback; the results show
                // that IsBusy is already false inside it and that it runs on the caller's thread.
                Assert.True(context.Work.TryTake(out Action completed, 5000));
                completed();
                Assert.Equal(1, runs);
                Assert.NotEqual(callerThread, workThread);
                Assert.Equal(new object[] { false, callerThread, "done", null }, results);

                results.Clear();
                // A null argument makes DoWork throw; release is still set, so the worker does not
                // block, and Completed gets a null result and the exception.
                worker.Run(null);
                Assert.True(context.Work.TryTake(out completed, 5000));
                completed();
                Assert.Null(results[2]);
                Assert.IsType<InvalidOperationException>(results[3]);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public void CommandLineParserFillsFlagsAndUrls()
        {
            CommandLineParser.Parse(new[] { "-settings", "-shop", "-convert", "http://a/v1", "http://a/v2", "-audio", "http://a/s" });
            Assert.True(CommandLineParser.ShowSettings);
            Assert.True(CommandLineParser.ShowShop);
            Assert.Equal(new[] { "http://a/v1", "http://a/v2" }, CommandLineParser.ConvertUrls);
            Assert.Equal(new[] { "http://a/s" }, CommandLineParser.AudioUrls);

            // A new Parse clears flags and lists left by the previous call.
            CommandLineParser.Parse(new string[0]);
            Assert.False(CommandLineParser.ShowSettings);
            Assert.Empty(CommandLineParser.ConvertUrls);
        }
    }
}
