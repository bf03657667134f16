// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Logger and LogWriter (Enterprise
// Library Logging Application Block, which no registry serves): entries go to
// System.Diagnostics.Trace, under the entry's first category.
using System;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// Static entry point that hands each entry to the current writer.
    /// </summary>
    public static class Logger
    {
        private static LogWriter writer;
        private static readonly object writerLock = new object();

        /// <summary>
        /// The writer in use; a disposed writer is replaced by a new one on the next call.
        /// </summary>
        public static LogWriter Writer
        {
            get
            {
                lock (writerLock)
                {
                    if (writer == null || writer.IsDisposed)
                    {
                        writer = new LogWriter();
                    }
                    return writer;
                }
            }
        }

        public static void Write(LogEntry log)
        {
            Writer.Write(log);
        }
    }

    /// <summary>
    /// Writes entries to the trace listeners.
    /// </summary>
    public class LogWriter : IDisposable
    {
        internal bool IsDisposed { get; private set; }

        public void Write(LogEntry log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            Trace.WriteLine(log.ToString(), log.Categories.FirstOrDefault());
            Trace.Flush();
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
