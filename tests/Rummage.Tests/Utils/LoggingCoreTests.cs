/*
 * Checks the static logging core through trace listeners and its write event: an entry's module,
 * method, text and parameters reach the trace output, EndLog waits for entries logged after an
 * earlier EndLog, and entries below the minimum priority are dropped. Writes may arrive on another
 * thread, so the tests poll.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Lanteno.Utils.LoggingCore;
using Xunit;

namespace Rummage.Tests.Utils
{
    public class LoggingCoreTests
    {
        /// <summary>
        /// Every access locks the builder because trace writes may come from a logging thread while
        /// the test reads.
        /// </summary>
        private class CapturingListener : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
            public string Read() { lock (Text) return Text.ToString(); }
        }

        [Fact]
        public void LoggedEntryReachesTheEnterpriseLibraryWriterWithItsParameters()
        {
            var listener = new CapturingListener();
            Trace.Listeners.Add(listener);
            try
            {
                LantenoLoggingCore.Log("TestModule", "TestMethod", "marker-7c1", 5, "firstParam", "secondParam");
                // Polls up to 100 times 50 ms, about five seconds, until the marker shows up.
                for (int i = 0; i < 100 && !listener.Read().Contains("marker-7c1"); i++) Thread.Sleep(50);
                string written = listener.Read();
                Assert.Contains("TestModule:TestMethod", written);
                Assert.Contains("marker-7c1", written);
                Assert.Contains("firstParam", written);
                Assert.Contains("secondParam", written);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void EndLogCalledAgainWaitsForTheEntriesLoggedSinceTheLastEnd()
        {
            var written = new List<string>();
            // Sleeps 300 ms before recording only the marker entry, so the assertion holds only if
            // the second EndLog blocks until this handler finishes.
            LantenoLoggingCore.WriteLantenoLogEventHandler slowWriter = entry =>
            {
                if (entry.Info == "after-end-5d2") { Thread.Sleep(300); lock (written) written.Add(entry.Info); }
            };
            LantenoLoggingCore.WriteLantenoLogEvent += slowWriter;
            try
            {
                // The first EndLog ends earlier logging; an entry logged afterwards must still be
                // written and awaited by the next EndLog.
                LantenoLoggingCore.EndLog();
                LantenoLoggingCore.Log("TestModule", "TestMethod", "after-end-5d2", 5);
                LantenoLoggingCore.EndLog();
                lock (written) Assert.Equal(new[] { "after-end-5d2" }, written);
            }
            finally
            {
                LantenoLoggingCore.WriteLantenoLogEvent -= slowWriter;
            }
        }

        [Fact]
        public void EntryBelowTheMinimumPriorityIsNotWritten()
        {
            var listener = new CapturingListener();
            Trace.Listeners.Add(listener);
            try
            {
                LantenoLoggingCore.Log("TestModule", "TestMethod", "low-3f9", LantenoLoggingCore.MinLogPriority - 1);
                LantenoLoggingCore.Log("TestModule", "TestMethod", "high-3f9", LantenoLoggingCore.MinLogPriority);
                // Waits for the entry at the minimum priority, then 200 ms more so a lower entry
                // written out of order would also have appeared.
                for (int i = 0; i < 100 && !listener.Read().Contains("high-3f9"); i++) Thread.Sleep(50);
                Thread.Sleep(200);
                Assert.DoesNotContain("low-3f9", listener.Read());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
