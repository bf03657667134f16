/*
 * Holds one log record that adds location (module, method, block), an event and type
 * classification, priority, a timer flag, thread and order ids, memory size and a stack trace to
 * the Enterprise Library LogEntry. The two full constructors differ only in where extra parameters
 * go: the string form keeps them in the Parameters array, while the key/value form merges them
 * into the base ExtendedProperties. LogInfo hands the finished entry to LantenoLoggingCore.Add.
 */
using System;
using System.Collections.Generic;

using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Lanteno.Utils.LoggingCore
{
    [Serializable]
    public class LantenoLogEntry : LogEntry
    {
        public String Module
        {
            get { return module; }
            set { module = value; }
        }

        public String Method
        {
            get { return method; }
            set { method = value; }
        }

        public String Block
        {
            get { return block; }
            set { block = value; }
        }

        public LantenoLoggingCoreEvent LoggingEvent
        {
            get { return loggingEvent; }
            set { loggingEvent = value; }
        }

        public LantenoLoggingCoreType LoggingType
        {
            get { return loggingType; }
            set { loggingType = value; }
        }

        public string Info
        {
            get { return info; }
            set { info = value; }
        }

        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public bool IncludeInTimer
        {
            get { return includeInTimer; }
            set { includeInTimer = value; }
        }

        /// <summary>
        /// These initializers are the values a default-constructed entry keeps until its properties
        /// are set: empty strings, a Custom event of Info type, priority 5, timer inclusion on,
        /// thread 0 and no parameters.
        /// </summary>
        private string module = string.Empty;
        private string method = string.Empty;
        private string block = string.Empty;
        private LantenoLoggingCoreEvent loggingEvent = LantenoLoggingCoreEvent.Custom;
        private LantenoLoggingCoreType loggingType = LantenoLoggingCoreType.Info;
        private string info = string.Empty;
        private int priority = 5;
        private bool includeInTimer = true;
        /// <summary>
        /// The timestamp is taken when the object is built, not when it is logged, so an entry
        /// filled in slowly records its creation time.
        /// </summary>
        private DateTime timestamp = DateTime.Now;
        private int threadID = 0;
        private string[] parameters = null;

        #region Constructors

        /// <summary>
        /// Relies entirely on the field initializers above; OrderID, WorkingMemoryBytes and
        /// StackTrace keep their type defaults (0, 0 and null).
        /// </summary>
        public LantenoLogEntry() : base() { }

        /// <summary>
        /// With no trailing arguments, the params array is empty rather than null; an explicit null
        /// is stored as null.
        /// </summary>
        public LantenoLogEntry(
            int orderId,
            DateTime timestamp,
            int threadID,
            string module,
            string method,
            string block,
            LantenoLoggingCoreEvent loggingEvent,
            LantenoLoggingCoreType loggingType,
            string info,
            int priority,
            bool includeInTimer,
            long workingMemoryBytes,
            string stackTrace,
            params string[] parameters)
            : base()
        {
            this.OrderID = orderId;
            this.module = module;
            this.method = method;
            this.block = block;
            this.loggingEvent = loggingEvent;
            this.loggingType = loggingType;
            this.info = info;
            this.priority = priority;
            this.includeInTimer = includeInTimer;
            this.timestamp = timestamp;
            this.threadID = threadID;
            this.parameters = parameters;
            this.WorkingMemoryBytes = workingMemoryBytes;
            this.StackTrace = stackTrace;
        }

        /// <summary>
        /// This overload leaves the Parameters array null and copies the pairs into
        /// ExtendedProperties instead.
        /// </summary>
        public LantenoLogEntry(
            int orderId,
            DateTime timestamp,
            int threadID,
            string module,
            string method,
            string block,
            LantenoLoggingCoreEvent loggingEvent,
            LantenoLoggingCoreType loggingType,
            string info,
            int priority,
            bool includeInTimer,
            long workingMemoryBytes,
            string stackTrace,
            params KeyValuePair<string, object>[] parameters)
            : base()
        {
            this.OrderID = orderId;
            this.module = module;
            this.method = method;
            this.block = block;
            this.loggingEvent = loggingEvent;
            this.loggingType = loggingType;
            this.info = info;
            this.priority = priority;
            this.includeInTimer = includeInTimer;
            this.timestamp = timestamp;
            this.threadID = threadID;
            this.WorkingMemoryBytes = workingMemoryBytes;
            this.StackTrace = stackTrace;

            // A null array is skipped, so the entry then has only whatever ExtendedProperties the
            // base already holds.
            if (parameters != null)
            {
                foreach (var item in parameters)
                {
                    // The first occurrence of a key wins: passing ("a", 1) and then ("a", 2)
                    // leaves "a" mapped to 1, and the second pair is dropped without error.
                    if (!ExtendedProperties.ContainsKey(item.Key))
                    {
                        this.ExtendedProperties.Add(item.Key, item.Value);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Sends this same instance to the logging core, so the entry's properties should be final
        /// before the call.
        /// </summary>
        public void LogInfo()
        {
            LantenoLoggingCore.Add(this);
        }

        public void LogInfo(object o)
        {
            LantenoLoggingCore.Add(this);
        }

        /// <summary>
        /// For threadID 3, OrderID 7, module "M", method "Run", block "B", a Custom Info entry at
        /// 14:05:09.1234, this yields "3-7: M.Run|B (Custom Info) 14:05:09.1234".
        /// </summary>
        public override String ToString()
        {
            // "HH" is a 24-hour clock. Info, Priority and the parameters are left out of the
            // summary.
            return String.Format("{0}-{1}: {2}.{3}|{4} ({5} {6}) {7}",
               threadID, OrderID, Module, Method, Block, LoggingEvent, LoggingType, Timestamp.ToString("HH:mm:ss.ffff"));
        }

        /// <summary>
        /// Shown second in the ToString summary, after the thread id.
        /// </summary>
        public int OrderID { get; set; }
        public long WorkingMemoryBytes { get; set; }
        public string StackTrace { get; set; }
        public string[] Parameters { get { return parameters; } set { parameters = value; } }
        public DateTime Timestamp { get { return timestamp; } set { timestamp = value; } }
        public int ThreadID { get { return threadID; } set { threadID = value; } }
    }
}
