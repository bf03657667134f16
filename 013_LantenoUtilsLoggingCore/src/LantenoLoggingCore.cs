/*
 * Collects log records from across the application, numbers them, and hands each to the thread
 * pool so callers do not wait on the Enterprise Library backend. The public Log and LogMethod*
 * calls funnel into one of two LogDetailed forms. These read the clock, thread id and, when
 * enabled, memory and stack, take the next id under lockObj, raise RecsWaitingToLog, then queue
 * the entry's LogInfo. Add may keep the entry in an in-memory queue, raises WriteLantenoLogEvent,
 * and writes to Logger when the priority reaches MinLogPriority; it then lowers the pending count.
 * InitLog starts a session with a fresh memory queue. EndLog waits up to four seconds for pending
 * entries before adding its own end marker, and WriteLogEntriesToFile calls EndLog, then saves the
 * remembered entries as XML.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Lanteno.Utils.LoggingCore
{
    #region " Core classes "

    public static class LantenoLoggingCore
    {
        #region " Public properties "

        /// <summary>
        /// Held only while the next id is read and currID advanced, so two threads cannot read the
        /// same value between those steps.
        /// </summary>
        public static object lockObj = new Object();
        /// <summary>
        /// Next id to hand out. It starts at 0 and InitLog does not reset it, so ids keep rising
        /// across log sessions; EndLog's marker uses int.MaxValue instead.
        /// </summary>
        public static int currID = 0;
        /// <summary>
        /// Entries that have been numbered but have not yet passed through Add. Each LogDetailed
        /// call and EndLog raise it, Add lowers it, and EndLog polls it.
        /// </summary>
        public static int RecsWaitingToLog = 0;

        /// <summary>
        /// When true, both LogDetailed forms return at once and the LogMethod* helpers also skip
        /// their stack walk. EndLog and WriteLogSimple do not check it.
        /// </summary>
        public static bool LoggingDisabled = false;
        /// <summary>
        /// Read twice: when an entry is created, to sample the working set (otherwise -1 is
        /// stored), and in WriteLog, to append that number to the message.
        /// </summary>
        public static bool CaptureMemoryUsage = false;
        /// <summary>
        /// Read when an entry is created, to capture a trace, and again in WriteLog, to append that
        /// trace to the message.
        /// </summary>
        public static bool CaptureStackTrace = false;
        /// <summary>
        /// Also governs error reporting: when on, exceptions caught in LogDetailed are traced and
        /// break into the debugger, and WriteLog traces its own failures.
        /// </summary>
        public static bool SendToDebugView = false;
        public static bool BreakOnUnexpectedExceptions = true;

        /// <summary>
        /// Entries below this priority reach only the memory queue and WriteLantenoLogEvent, not
        /// Logger. At 2, the InitLog and EndLog markers (priority 1) stay out of the backend, while
        /// block markers (3) and method markers (4) are written.
        /// </summary>
        public static int MinLogPriority = 2;

        #endregion
        #region " Local properties "

        /// <summary>
        /// Set by SetRememberEventsOn; while true, Add keeps every entry in logEntries for
        /// GetLogEntries and WriteLogEntriesToFile.
        /// </summary>
        static bool rememberEvents = false;
        /// <summary>
        /// InitLog replaces this queue rather than clearing it, so a queue obtained earlier from
        /// GetLogEntries stops receiving entries.
        /// </summary>
        private static ConcurrentQueue<LantenoLogEntry> logEntries = new ConcurrentQueue<LantenoLogEntry>();

        #endregion
        #region " Start/end logging "

        public static void InitLog()
        {
            // Starting a session drops the entries remembered from any earlier one.
            logEntries = new ConcurrentQueue<LantenoLogEntry>();
            // Priority 1 is below the default MinLogPriority of 2, so this start marker is
            // remembered and raised as an event but is not written to Logger.
            LogDetailed("Lanteno.Utils.Logging.LantenoLogging", "Log", "", LantenoLoggingCoreEvent.Start, LantenoLoggingCoreType.Info, "", 1, true, new KeyValuePair<string, object>[0]);
        }

        public static void LogMethodStart()
        {
            if (!LoggingDisabled)
            {
                // Resolved here rather than in LogDetailed because GetCurrentCallingMethod counts
                // frames from this helper, making frame 2 the method that called LogMethodStart.
                MethodBase methodBase = GetCurrentCallingMethod();
                LogDetailed(methodBase.DeclaringType.FullName, methodBase.Name, "", LantenoLoggingCoreEvent.Start, LantenoLoggingCoreType.Info, "", 4, true, new KeyValuePair<string, object>[0]);
            }
        }

        public static void LogMethodStart(string info)
        {
            if (!LoggingDisabled)
            {
                MethodBase methodBase = GetCurrentCallingMethod();
                LogDetailed(methodBase.DeclaringType.FullName, methodBase.Name, "", LantenoLoggingCoreEvent.Start, LantenoLoggingCoreType.Info, info, 4, true, new KeyValuePair<string, object>[0]);
            }
        }

        /// <summary>
        /// Block markers carry priority 3, one below the method markers, and record the block name
        /// in the entry's Block field.
        /// </summary>
        public static void LogMethodBlockStart(string block)
        {
            if (!LoggingDisabled)
            {
                MethodBase methodBase = GetCurrentCallingMethod();
                LogDetailed(methodBase.DeclaringType.FullName, methodBase.Name, block, LantenoLoggingCoreEvent.Start, LantenoLoggingCoreType.Info, "", 3, true, new KeyValuePair<string, object>[0]);
            }
        }

        public static void LogMethodEnd()
        {
            if (!LoggingDisabled)
            {
                MethodBase methodBase = GetCurrentCallingMethod();
                LogDetailed(methodBase.DeclaringType.FullName, methodBase.Name, "", LantenoLoggingCoreEvent.End, LantenoLoggingCoreType.Info, "", 4, true, new KeyValuePair<string, object>[0]);
            }
        }

        public static void LogMethodBlockEnd(string block)
        {
            if (!LoggingDisabled)
            {
                MethodBase methodBase = GetCurrentCallingMethod();
                LogDetailed(methodBase.DeclaringType.FullName, methodBase.Name, block, LantenoLoggingCoreEvent.End, LantenoLoggingCoreType.Info, "", 3, true, new KeyValuePair<string, object>[0]);
            }
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame; if it were folded into its caller,
        /// the frame index used below would land one method too far up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MethodBase GetCurrentCallingMethod()
        {
            StackTrace st = new StackTrace();

            StackFrame sf;

            // Frame 0 is this method and frame 1 the LogMethod* helper, so frame 2 is the code
            // being logged. With only two frames, the helper itself is reported.
            if (st.FrameCount > 2)
            {
                sf = st.GetFrame(2);
            }
            else
            {
                sf = st.GetFrame(1);
            }

            return sf.GetMethod();
        }

        #endregion
        #region " Severities "

        /// <summary>
        /// How bad a logged event is; Log writes it with the matching entry type.
        /// </summary>
        public enum LantenoSeverity
        {
            Error
        }

        /// <summary>
        /// Detail levels passed as a Log priority, so an entry logged at a level reaches the
        /// backend when the level is at least MinLogPriority.
        /// </summary>
        public enum LantenoLoggingLevelDetails
        {
            Information = 4
        }

        #endregion
        #region " Logging "

        /// <summary>
        /// Plain messages use priority 4 and pass includeInTimer as false, unlike the method and
        /// block markers.
        /// </summary>
        public static void Log(string module, string method, string DisplayText)
        {
            LogDetailed(module, method, "", LantenoLoggingCoreEvent.Custom, LantenoLoggingCoreType.Info, DisplayText, 4, false, new KeyValuePair<string, object>[0]);
        }

        /// <summary>
        /// As the three-argument form, with the trace event type kept as the entry's logging type,
        /// so a Warning is written with Warning severity.
        /// </summary>
        public static void Log(string module, string method, string DisplayText, TraceEventType eventType)
        {
            // Trace types other than the three below, such as Information or Verbose, keep the
            // Info default.
            LantenoLoggingCoreType loggingType = LantenoLoggingCoreType.Info;
            switch (eventType)
            {
                case TraceEventType.Critical:
                    loggingType = LantenoLoggingCoreType.Critical;
                    break;
                case TraceEventType.Error:
                    loggingType = LantenoLoggingCoreType.Error;
                    break;
                case TraceEventType.Warning:
                    loggingType = LantenoLoggingCoreType.Warn;
                    break;
            }
            LogDetailed(module, method, "", LantenoLoggingCoreEvent.Custom, loggingType, DisplayText, 4, false, new KeyValuePair<string, object>[0]);
        }

        /// <summary>
        /// As the TraceEventType form: Error is written with Error severity at priority 4.
        /// </summary>
        public static void Log(string module, string method, string DisplayText, LantenoSeverity severity)
        {
            Log(module, method, DisplayText, TraceEventType.Error);
        }

        /// <summary>
        /// As the TraceEventType form, a catastrophic event being written as Critical.
        /// </summary>
        public static void Log(string module, string method, string DisplayText, TRACE_CATEGORY category)
        {
            // The category's value is not read. Every call logs Critical, which WriteLog then
            // sends to Logger with Error severity.
            Log(module, method, DisplayText, TraceEventType.Critical);
        }

        /// <summary>
        /// The level is the entry's priority.
        /// </summary>
        public static void Log(string module, string method, string info, LogLevels level)
        {
            // For example, LogLevels.Diagnostic becomes priority 3, which passes the default
            // MinLogPriority of 2; the call binds to the params-string form with no parameters.
            Log(module, method, info, (int)level);
        }

        /// <summary>
        /// As the three-argument form, the component's name being the module.
        /// </summary>
        public static void Log(Lanteno.Utils.Enums.LoggingAppComponentEnums component, string method, string DisplayText)
        {
            Log(component.ToString(), method, DisplayText);
        }

        /// <summary>
        /// Unlike the three-argument form, this entry counts toward the timer, and the priority is
        /// whatever the caller supplies.
        /// </summary>
        public static void Log(string module, string method, string info, int priority, params string[] parameters)
        {
            LogDetailed(module, method, "", LantenoLoggingCoreEvent.Custom, LantenoLoggingCoreType.Info, info, priority, true, parameters);
        }

        /// <summary>
        /// The event-marker forms leave info empty, so a caller can log Checkpoint or Exception
        /// events for a named block without a message.
        /// </summary>
        public static void Log(string module, string method, string block, LantenoLoggingCoreEvent loggingEvent, int priority, params string[] parameters)
        {
            LogDetailed(module, method, block, loggingEvent, LantenoLoggingCoreType.Info, string.Empty, priority, true, parameters);
        }

        public static void Log(string module, string method, LantenoLoggingCoreEvent loggingEvent, int priority, params string[] parameters)
        {
            LogDetailed(module, method, "", loggingEvent, LantenoLoggingCoreType.Info, string.Empty, priority, true, parameters);
        }

        /// <summary>
        /// Everything tied to the calling thread (time, thread id, memory, stack) is captured here
        /// before the entry goes to the thread pool, because LogInfo runs later on another thread.
        /// </summary>
        public static void LogDetailed(string module, string method, string block, LantenoLoggingCoreEvent loggingEvent, LantenoLoggingCoreType loggingType, string info, int priority, bool includeInTimer, params string[] parameters)
        {
            try
            {
                // Nothing is logged inside the devenv process. The check is cached, so the process
                // lookup happens only once.
                if (LoggingDisabled || IsCodeRunningInDesignMode())
                    return;

                DateTime CurrTime = DateTime.Now;

                if (SendToDebugView)
                {
                    string paramString = "None";
                    // A null or empty parameter list prints as None; parameters {"a","b"} print as
                    // a,b.
                    if (parameters != null && parameters.Length > 0)
                    {
                        paramString = string.Join(",", parameters);
                    }
                    Debug.WriteLine("Module : " + module
                                    + "; Method : " + method
                                    + "; Block : " + block
                                    + "; Info : " + info
                                    + "; Paramaters: " + paramString
                                    + "; Priority: " + priority.ToString()
                                    + "; Include in timer: " + includeInTimer.ToString()
                                    + "; Logging Type: " + Enum.GetName(typeof(LantenoLoggingCoreType), loggingType)
                                    + "; Logging Event: " + Enum.GetName(typeof(LantenoLoggingCoreEvent), loggingEvent));
                }

                long workingMemoryBytes = -1;
                string stackTrace = String.Empty;

                if (CaptureMemoryUsage)
                {
                    workingMemoryBytes = GetMemoryBytes();
                }
                if (CaptureStackTrace)
                {
                    stackTrace = GetStackTrace();
                }

                int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

                // The id is read and advanced as one step under the lock. For example, with currID
                // at 7, this entry gets 7 and the next caller sees 8.
                Monitor.TryEnter(lockObj, 3000); //To prevent deadlock
                int id = currID;
                Interlocked.Increment(ref currID);
                // Raised before the work item is queued, so EndLog cannot see zero while this
                // entry is still pending.
                Interlocked.Increment(ref RecsWaitingToLog);
                Monitor.Exit(lockObj);

                LantenoLogEntry logEntry = new LantenoLogEntry(id, CurrTime, threadId, module, method, block, loggingEvent, loggingType, info, priority, includeInTimer, workingMemoryBytes, stackTrace, parameters);

                // Returns at once and the entry is handled later on a pool thread, so records from
                // different threads can be processed out of id order.
                ThreadPool.QueueUserWorkItem(new WaitCallback(logEntry.LogInfo));
            }
            catch (Exception ex)
            {
                // Failures are swallowed so that logging never throws into the caller; they are
                // reported only when SendToDebugView is on.
                if (SendToDebugView)
                {
                    Trace.WriteLine("LantenoLogging.LogInternal: " + ex.Message.ToString());
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Same steps as the string-parameter form, but it writes no debug view line and takes
        /// named values as parameters.
        /// </summary>
        public static void LogDetailed(string module, string method, string block, LantenoLoggingCoreEvent loggingEvent, LantenoLoggingCoreType loggingType, string info, int priority, bool includeInTimer, params KeyValuePair<string, object>[] parameters)
        {
            try
            {
                if (LoggingDisabled || IsCodeRunningInDesignMode())
                    return;

                DateTime CurrTime = DateTime.Now;
                int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

                long workingMemoryBytes = -1;
                string stackTrace = String.Empty;

                if (CaptureMemoryUsage)
                {
                    workingMemoryBytes = GetMemoryBytes();
                }
                if (CaptureStackTrace)
                {
                    stackTrace = GetStackTrace();
                }

                Monitor.TryEnter(lockObj, 3000); //To prevent deadlock
                int id = currID;
                Interlocked.Increment(ref currID);
                Interlocked.Increment(ref RecsWaitingToLog);
                Monitor.Exit(lockObj);

                LantenoLogEntry logEntry = new LantenoLogEntry(id, CurrTime, threadId, module, method, block, loggingEvent, loggingType, info, priority, includeInTimer, workingMemoryBytes, stackTrace, parameters);

                ThreadPool.QueueUserWorkItem(new WaitCallback(logEntry.LogInfo));
            }
            catch (Exception ex)
            {
                if (SendToDebugView)
                {
                    Trace.WriteLine("LantenoLogging.LogInternal: " + ex.Message.ToString());
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// WorkingSet64 is the physical memory of this process in bytes; the Process object is
        /// disposed once it has been read.
        /// </summary>
        private static long GetMemoryBytes()
        {
            using (Process process = System.Diagnostics.Process.GetCurrentProcess())
            {
                return process.WorkingSet64;
            }
        }

        /// <summary>
        /// Skips three frames: this method, LogDetailed and the method that called LogDetailed. A
        /// trace taken through a Log overload therefore starts at that overload's caller.
        /// </summary>
        private static string GetStackTrace()
        {
            return new StackTrace(3).ToString();
        }

        public static void EndLog()
        {
            LantenoLogEntry logEntry = null;
            // The working set is sampled only when enabled; otherwise -1 marks it as not captured,
            // as in LogDetailed.
            if (CaptureMemoryUsage)
            {
                // With id int.MaxValue the end marker sorts after every numbered entry, and with
                // priority 1 it is not written to Logger at the default MinLogPriority.
                logEntry = new LantenoLogEntry(int.MaxValue, DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, "Lanteno.Utils.Logging.LantenoLogging", "Log", "", LantenoLoggingCoreEvent.End, LantenoLoggingCoreType.Info, "", 1, true, GetMemoryBytes(), "", new KeyValuePair<string, object>[0]);
            }
            else
            {
                logEntry = new LantenoLogEntry(int.MaxValue, DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, "Lanteno.Utils.Logging.LantenoLogging", "Log", "", LantenoLoggingCoreEvent.End, LantenoLoggingCoreType.Info, "", 1, true, -1, "", new KeyValuePair<string, object>[0]);
            }

            //Delay until all the records in the current logging queue have been sent to the logger
            if (RecsWaitingToLog > 0)
            {
                // Polls every 50 ms for at most about four seconds (some 80 checks). If entries
                // are still pending after that, the end marker is added anyway.
                DateTime timeOutTime = DateTime.UtcNow.AddSeconds(4);
                while (DateTime.UtcNow <= timeOutTime && RecsWaitingToLog > 0) //Timeout after 4 secs
                {
                    Thread.Sleep(50);
                }
            }
            // Counted as the queued entries are, since Add takes each entry off the count.
            Interlocked.Increment(ref RecsWaitingToLog);
            // Added synchronously on this thread rather than through the thread pool, so the
            // marker is already in the memory queue when EndLog returns.
            Add(logEntry);
        }
        #endregion
        #region " Logging unchanged from MOSS project "

        /// <summary>
        /// Runs in this order: memory queue, WriteLantenoLogEvent, then the backend. The counter
        /// is decremented in finally so a throwing handler cannot leave EndLog waiting for the full
        /// timeout.
        /// </summary>
        internal static void Add(LantenoLogEntry logEntry)
        {
            try
            {
                if (rememberEvents)
                {
                    logEntries.Enqueue(logEntry);
                }
                if (WriteLantenoLogEvent != null)
                {
                    WriteLantenoLogEvent(logEntry);
                }
                if (logEntry.Priority >= LantenoLoggingCore.MinLogPriority)
                {
                    WriteLog(logEntry);
                }
            }
            finally
            {
                Interlocked.Decrement(ref RecsWaitingToLog);
            }
        }

        /// <summary>
        /// Remembering lasts until SetRememberEventsOff is called; entries logged while it is off
        /// never enter the queue.
        /// </summary>
        public static void SetRememberEventsOn()
        {
            LantenoLoggingCore.rememberEvents = true;
        }

        public static void SetRememberEventsOff()
        {
            LantenoLoggingCore.rememberEvents = false;
        }

        /// <summary>
        /// Returns the live queue itself, which keeps growing while remembering is on and is
        /// replaced by the next InitLog.
        /// </summary>
        public static ConcurrentQueue<LantenoLogEntry> GetLogEntries()
        {
            return logEntries;
        }

        public static void WriteLogEntriesToFile(string fileName)
        {
            EndLog(); //Add an end event to make sure all log events are applied

            FileInfo fileInfo = new FileInfo(fileName);
            try
            {
                // Any existing file is removed first so the output does not follow old content. A
                // failed delete is ignored, and the append below then adds to the old file.
                fileInfo.Delete();
            }
            catch
            {
            }

            StreamWriter sw = null;

            try
            {
                sw = fileInfo.AppendText();

                // The overrides mark the Categories and ExtendedProperties members of the
                // Enterprise Library LogEntry type as ignored during serialization.
                XmlAttributeOverrides ignoreJunkOverrides = new XmlAttributeOverrides();
                XmlAttributes ignoreJunk = new XmlAttributes();
                ignoreJunk.XmlIgnore = true; // this should exclude the member when serializing

                // default attributes to maintian backwards compatability - just add the ignore override
                ignoreJunkOverrides.Add(typeof(LogEntry), "Categories", ignoreJunk);
                ignoreJunkOverrides.Add(typeof(LogEntry), "ExtendedProperties", ignoreJunk);

                // The whole array is written as one XML document. Only remembered entries are in
                // it, so with remembering off the document holds an empty array.
                XmlSerializer ser = new XmlSerializer(typeof(LantenoLogEntry[]), ignoreJunkOverrides);
                sw.AutoFlush = true;

                using (Stream writer = sw.BaseStream)
                {
                    ser.Serialize(sw.BaseStream, logEntries.ToArray());
                }
            }
            finally
            {
                if (sw != null)
                {
                    try
                    {
                        sw.Close();
                        sw.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Goes straight to the backend, bypassing the id counter, the pending count, the thread
        /// pool, the memory queue and WriteLantenoLogEvent. Priority 5 passes the default
        /// threshold.
        /// </summary>
        public static void WriteLogSimple(string logString)
        {
            WriteLog(new LantenoLogEntry(0, DateTime.Now, 0, "N/A", "N/A", "", LantenoLoggingCoreEvent.Custom, LantenoLoggingCoreType.Info, logString, 5, false, -1, "", new KeyValuePair<string, object>[0]));
        }

        /// <summary>
        /// Raised from WriteLog with the filled-in backend entry just before Logger.Write, so a
        /// handler can still change that entry.
        /// </summary>
        public static event WriteLogEventHandler WriteLogEvent;

        public delegate void WriteLogEventHandler(Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry logentry);

        /// <summary>
        /// Raised from Add for every entry, whatever its priority, on the thread that runs Add.
        /// </summary>
        public static event WriteLantenoLogEventHandler WriteLantenoLogEvent;

        public delegate void WriteLantenoLogEventHandler(LantenoLogEntry logentry);

        private static void WriteLog(LantenoLogEntry logEntry)
        {
            Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry LogEntry = new Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry();

            try
            {
                LogEntry.EventId = 5001;

                // Error and Critical both become Error, Warn becomes Warning, and Info and
                // ExceptionAttachedToNetworkError fall through to Information.
                switch (logEntry.LoggingType)
                {
                    case LantenoLoggingCoreType.Error:
                    case LantenoLoggingCoreType.Critical:
                        LogEntry.Severity = TraceEventType.Error;
                        break;
                    case LantenoLoggingCoreType.Warn:
                        LogEntry.Severity = TraceEventType.Warning;
                        break;
                    default:
                        LogEntry.Severity = TraceEventType.Information;
                        break;
                }

                LogEntry.TimeStamp = logEntry.Timestamp;

                // For example, module App.Orders, method Save and event Start give the title
                // App.Orders:Save (Start).
                LogEntry.Title = logEntry.Module + ":" + logEntry.Method + " (" + logEntry.LoggingEvent.ToString() + ")";
                LogEntry.Win32ThreadId = logEntry.ThreadID.ToString();
                LogEntry.Message = logEntry.Info;

                LogEntry.Priority = logEntry.Priority;

                // The flags are read now, not when the entry was made, so turning one on after an
                // entry was created appends -1 bytes or an empty trace.
                if (CaptureMemoryUsage)
                {
                    LogEntry.Message = LogEntry.Message + string.Format("\r\nMemory Working Set = {0} bytes", logEntry.WorkingMemoryBytes);
                }
                if (CaptureStackTrace)
                {
                    LogEntry.Message = LogEntry.Message + string.Format("\r\n{0}", logEntry.StackTrace);
                }

                // Every entry is filed under the single category Action.
                LogEntry.Categories.Add("Action");

                // Each parameter becomes an extended property key with a null value; a repeated
                // name is added only once.
                if (logEntry.Parameters != null)
                {
                    foreach (string param in logEntry.Parameters)
                    {
                        if (!LogEntry.ExtendedProperties.Contains(new KeyValuePair<string, object>(param, null)))
                        {
                            LogEntry.ExtendedProperties.Add(param, null);
                        }
                    }
                }

                if (WriteLogEvent != null)
                {
                    WriteLogEvent(LogEntry);
                }

                Logger.Write(LogEntry);
            }
            catch (Exception ex)
            {
                if (SendToDebugView)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(LogEntry.Message);
                }
            }
        }
        #endregion
        #region " Utilities "

        public static void ClearLog(string pathAndFileName)
        {
            // The shared writer is disposed before the delete; File.Delete throws if the file is
            // still open elsewhere.
            Logger.Writer.Dispose();
            File.Delete(pathAndFileName);
        }

        /// <summary>
        /// Null until first asked. The process name lookup then runs once, and the answer is kept
        /// for the life of the process.
        /// </summary>
        private static bool? runningInDesignMode = null;

        public static bool IsCodeRunningInDesignMode()
        {
            if (runningInDesignMode == null)
            {
                Process p = Process.GetCurrentProcess();
                // The name is lowercased and trimmed before comparing, so any casing of it
                // matches.
                runningInDesignMode = p.ProcessName.ToLower().Trim() == "devenv";
                p.Dispose();
            }
            return (bool)runningInDesignMode;
        }

        #endregion
    }
    #endregion

    #region " Classes "

    /// <summary>
    /// Kinds of entry. In the backend, Error and Critical share Error severity, and
    /// ExceptionAttachedToNetworkError is written as Information.
    /// </summary>
    public enum LantenoLoggingCoreType
    {
        Info,
        Warn,
        Error,
        Critical,
        ExceptionAttachedToNetworkError
    }

    /// <summary>
    /// Log priorities by name, for the Log form that takes a level.
    /// </summary>
    public enum LogLevels
    {
        Diagnostic = 3
    }

    /// <summary>
    /// Categories of traced events, for the Log form that takes one.
    /// </summary>
    public enum TRACE_CATEGORY
    {
        CATASTROPHIC
    }

    /// <summary>
    /// What an entry marks; its name appears in parentheses in the backend title.
    /// </summary>
    public enum LantenoLoggingCoreEvent
    {
        Start,
        End,
        Custom,
        Checkpoint,
        Exception
    }

    #endregion

}
