// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry (Enterprise Library Logging
// Application Block, which no registry serves). Only the members the program uses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// One log message with its severity, categories and extra properties.
    /// </summary>
    [Serializable]
    public class LogEntry
    {
        public LogEntry()
        {
            EventId = 0;
            Priority = -1;
            Severity = TraceEventType.Information;
            TimeStamp = DateTime.UtcNow;
            Title = string.Empty;
            Message = string.Empty;
            Categories = new List<string>();
            ExtendedProperties = new Dictionary<string, object>();
        }

        public int EventId { get; set; }
        public int Priority { get; set; }
        public TraceEventType Severity { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Win32ThreadId { get; set; }
        public ICollection<string> Categories { get; set; }
        public IDictionary<string, object> ExtendedProperties { get; set; }

        /// <summary>
        /// The text written by the trace listeners: time, severity, title, message, then the
        /// extended properties.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.AppendFormat("{0:o} {1} [{2}] {3}: {4}", TimeStamp, Severity, string.Join(",", Categories), Title, Message);
            foreach (KeyValuePair<string, object> property in ExtendedProperties)
            {
                text.AppendFormat(" {0}={1}", property.Key, property.Value);
            }
            return text.ToString();
        }
    }
}
