/*
 * Funnels caught exceptions into LantenoLoggingCore, and lets Prism log through it. Every
 * exception entry point first asks CatchRepeatedErrorsAndHandle whether the exception should be
 * logged in full. If so, it adds a stack summary and the calling assembly's version to the
 * parameters, then logs at priority 9 for unexpected errors or 3 for expected ones. Unexpected
 * entry points then raise ReportBreakPointUp through BreakPointHere and return the subscriber's
 * answer. The last exception and the repeat counter are static, so every caller in the process
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Practices.Prism.Logging;
using System.Reflection;
namespace Lanteno.Utils.LoggingCore
{
    public static class LantenoExceptionHandlerCore
    {
        /// <summary>
        /// Priority given to LogDetailed for unexpected exceptions and for repeat notes; expected
        /// exceptions use expectedLogPriority instead.
        /// </summary>
        static Int32 unexpectedLogPriority = 9;
        static Int32 expectedLogPriority = 3;
        /// <summary>
        /// The next exception is compared with this one by Source and Message; it is replaced
        /// whenever a different exception arrives.
        /// </summary>
        static Exception lastException = null;
        /// <summary>
        /// Repeats counted after the first occurrence: 0 on the first call, 1 on the second.
        /// </summary>
        static Int32 numberOfTimesSameExceptionHasRepeated = 0;
        /// <summary>
        /// Repeats up to this count still log in full: with 1, the first and second occurrences log
        /// and later ones are suppressed.
        /// </summary>
        static Int32 numberOfTimesSameExceptionCanRepeat = 1;
        /// <summary>
        /// Interval for writing the repeat note again; the note's text also quotes this number.
        /// </summary>
        static Int32 numberOfRepeatsBetweenRecoding = 100;
        /// <summary>
        /// Set once the first repeat note is written, so the note waits for the next multiple of
        /// the interval; it is reset together with the counter.
        /// </summary>
        static bool repeatMessageGiven = false;

        static LantenoExceptionHandlerCore()
        {
            if (LantenoLoggingCore.IsCodeRunningInDesignMode())
            {

            }
        }

        /// <summary>
        /// Logs in full unless suppressed as a repeat, then raises the breakpoint event either way.
        /// Unlike the other unexpected overloads, it calls BreakPointHere without parameters, so
        /// subscribers receive an empty array.
        /// </summary>
        public static MessageBoxResponseLanteno UnexpectedExceptionEncountered(String module, String method, String block, String info, Exception ex, params String[] parameters)
        {
            if (CatchRepeatedErrorsAndHandle(module, method, block, info, ex, parameters))
            {
                // GetCallingAssembly resolves to the assembly that called this entry point, so the
                // logged version is the caller's, not this library's.
                parameters = SetAssemblyVersionFromCallingAssembly(parameters, Assembly.GetCallingAssembly().GetName().Version.ToString());
                LantenoLoggingCore.LogDetailed(module, method, block, LantenoLoggingCoreEvent.Exception, LantenoLoggingCoreType.Error, info + " " + ex.ToString(), unexpectedLogPriority, false, parameters);
            }

            return LantenoExceptionHandlerCore.BreakPointHere(module, method, block, ex);
        }
        /// <summary>
        /// Returns true when the caller should log in full. Trace: a first occurrence resets the
        /// count to 0 and returns true; a second identical one gives 1, still true; the third gives
        /// 2, which exceeds the limit, so the repeat note is written and false is returned; counts
        /// 3 to 99 stay silent; counts 100, 200 and so on write the note again.
        /// </summary>
        public static bool CatchRepeatedErrorsAndHandle(String module, String method, String block, String info, Exception ex, String[] parameters)
        {
            // A null ex never matches, so it takes the reset branch and is treated as new.
            if (lastException != null && ex != null && lastException.Source == ex.Source && lastException.Message == ex.Message)
            {
                numberOfTimesSameExceptionHasRepeated++;
            }
            else
            {
                numberOfTimesSameExceptionHasRepeated = 0;
                lastException = ex;
                repeatMessageGiven = false;
            }

            if (numberOfTimesSameExceptionHasRepeated > numberOfTimesSameExceptionCanRepeat)
            {
                if (!repeatMessageGiven || numberOfTimesSameExceptionHasRepeated % numberOfRepeatsBetweenRecoding == 0)
                {
                    repeatMessageGiven = true;
                    LantenoLoggingCore.LogDetailed(module, method, block, LantenoLoggingCoreEvent.Exception, LantenoLoggingCoreType.ExceptionAttachedToNetworkError,
                     info + " This is a repeated error and will only be logged every " + numberOfRepeatsBetweenRecoding.ToString() +
                     " it repeats, so far it has repeated " + numberOfTimesSameExceptionHasRepeated.ToString() + ex.ToString(), unexpectedLogPriority, false, parameters);

                }
                // Suppressed repeats return false whether or not a note was written this time.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same flow, with a log type chosen by the caller and no info text. The event receives the
        /// extended parameters, or the original ones when logging was suppressed.
        /// </summary>
        public static MessageBoxResponseLanteno UnexpectedExceptionEncountered(String module, String method, String block, LantenoLoggingCoreType logType, Exception ex, params String[] parameters)
        {
            if (CatchRepeatedErrorsAndHandle(module, method, block, "", ex, parameters))
            {
                parameters = SetAssemblyVersionFromCallingAssembly(parameters, Assembly.GetCallingAssembly().GetName().Version.ToString());
                LantenoLoggingCore.LogDetailed(module, method, block, LantenoLoggingCoreEvent.Exception, logType, ex.ToString(), unexpectedLogPriority, false, parameters);
            }

            return LantenoExceptionHandlerCore.BreakPointHere(module, method, block, ex, parameters);
        }

        /// <summary>
        /// Returns an array two slots longer than the input. The second-to-last slot holds a text
        /// rendering of the current call stack, and the last holds "Vers: " plus the given version.
        /// A null input yields a new two-element array. Array.Resize allocates a new array, so the
        /// caller's array is left as it was.
        /// </summary>
        public static String[] SetAssemblyVersionFromCallingAssembly(String[] parameters, String callingAssemblyVersion)
        {
            // Captured here, so the first frame is this method itself, followed by the logging
            // entry point and its callers.
            StackTrace stackTrace = new StackTrace();
            int numParams = 1;
            // A newly constructed StackTrace is never null, so numParams is always 2 and both
            // reserved slots get filled.
            if (stackTrace != null)
            {
                numParams += 1;
            }


            if (parameters == null)
            {
                parameters = new String[numParams];
            }
            else
            {
                System.Array.Resize<String>(ref parameters, (parameters.Length+numParams));
            }

            String simpleStack = String.Empty;

            if (stackTrace != null)
            {
                StackFrame[] trace = stackTrace.GetFrames();

                // Each frame becomes one entry, for example "Module: App.dll Method : Save Parms :
                // path(String)(Code Line Number 42);" and a line break; parameter names and types
                // run together with no separator between parameters.
                for (int loop = 0; loop < trace.Length; loop++)
                {
                    StackFrame frame = trace[loop];

                    simpleStack += "Module: " + frame.GetMethod().Module;
                    simpleStack += " Method : " + frame.GetMethod().Name;
                    if (frame.GetMethod().GetParameters() != null)
                    {
                        simpleStack += " Parms : ";
                        ParameterInfo[] pis = frame.GetMethod().GetParameters();
                        for (int loop2 = 0; loop2 < pis.Length; loop2++)
                        {
                            ParameterInfo info = pis[loop2];
                            if (info != null)
                            {
                                if (info.Name != null)
                                {
                                    simpleStack += info.Name.ToString();
                                }

                                if (info.ParameterType != null && info.ParameterType.Name != null)
                                {
                                    simpleStack += "(" + info.ParameterType.Name + ")";
                                }
                            }
                        }

                    }
                    // GetFileLineNumber returns 0 when no debug symbol information is available,
                    // and the line marker is left out in that case.
                    if (frame.GetFileLineNumber() != 0)
                    {
                        simpleStack += "(Code Line Number " + frame.GetFileLineNumber().ToString() + ")";
                    }
                    simpleStack += ";\r\n ";
                }

                parameters[parameters.Length-2] = "Full Simple Layout Stack: " + simpleStack;
            }

            parameters[parameters.Length-1] = "Vers: " + callingAssemblyVersion;

            return parameters;
        }


        /// <summary>
        /// Same flow with the log type fixed to Error; the extended parameters reach the breakpoint
        /// event.
        /// </summary>
        public static MessageBoxResponseLanteno UnexpectedExceptionEncountered(String module, String method, String block, Exception ex, params String[] parameters)
        {
            if (CatchRepeatedErrorsAndHandle(module, method, block, "", ex, parameters))
            {
                parameters = SetAssemblyVersionFromCallingAssembly(parameters, Assembly.GetCallingAssembly().GetName().Version.ToString());
                LantenoLoggingCore.LogDetailed(module, method, block, LantenoLoggingCoreEvent.Exception, LantenoLoggingCoreType.Error, ex.ToString(), unexpectedLogPriority, false, parameters);
            }

            return LantenoExceptionHandlerCore.BreakPointHere(module, method, block, ex, parameters);
        }

        /// <summary>
        /// Expected-exception variant: logs at the lower priority and never raises
        /// ReportBreakPointUp, so there is no response to return.
        /// </summary>
        public static void ExpectedExceptionEncountered(String module, String method, String block, String info, Exception ex, params String[] parameters)
        {
            if (CatchRepeatedErrorsAndHandle(module, method, block, info, ex, parameters))
            {
                parameters = SetAssemblyVersionFromCallingAssembly(parameters, Assembly.GetCallingAssembly().GetName().Version.ToString());
                LantenoLoggingCore.LogDetailed(module, method, block, LantenoLoggingCoreEvent.Exception, LantenoLoggingCoreType.Error, info + " " + ex.ToString(), expectedLogPriority, false, parameters);
            }

        }

        /// <summary>
        /// Expected variant with a log type chosen by the caller; the info text is empty when
        /// checking repeats.
        /// </summary>
        public static void ExpectedExceptionEncountered(String module, String method, String block, LantenoLoggingCoreType logType, Exception ex, params String[] parameters)
        {
            if (CatchRepeatedErrorsAndHandle(module, method, block, "", ex, parameters))
            {
                parameters = SetAssemblyVersionFromCallingAssembly(parameters, Assembly.GetCallingAssembly().GetName().Version.ToString());
                LantenoLoggingCore.LogDetailed(module, method, block, LantenoLoggingCoreEvent.Exception, logType, ex.ToString(), expectedLogPriority, false, parameters);
            }
        }



        /// <summary>
        /// Expected variant with the log type fixed to Error and no info text.
        /// </summary>
        public static void ExpectedExceptionEncountered(String module, String method, String block, Exception ex, params String[] parameters)
        {
            if (CatchRepeatedErrorsAndHandle(module, method, block, "", ex, parameters))
            {
                parameters = SetAssemblyVersionFromCallingAssembly(parameters, Assembly.GetCallingAssembly().GetName().Version.ToString());
                LantenoLoggingCore.LogDetailed(module, method, block, LantenoLoggingCoreEvent.Exception, LantenoLoggingCoreType.Error, ex.ToString(), expectedLogPriority, false, parameters);
            }
        }

        /// <summary>
        /// Subscriber that decides the response to an unexpected exception; only the unexpected
        /// entry points raise it.
        /// </summary>
        public static event ReportBreakPointUpHandler ReportBreakPointUp;
        /// <summary>
        /// Returns None when nothing is subscribed; with several subscribers, the value from the
        /// last one invoked is returned, as for any multicast delegate.
        /// </summary>
        public static MessageBoxResponseLanteno BreakPointHere(String module, String method, String block, Exception ex, params String[] parameters)
        {
            MessageBoxResponseLanteno meunResponse = MessageBoxResponseLanteno.None;
            if (ReportBreakPointUp != null)
            {
                meunResponse = ReportBreakPointUp(module, method, block, ex, parameters);
            }

            return meunResponse;
        }
    }

    /// <summary>
    /// Adapter through which Prism writes to LantenoLoggingCore, tagging each entry with the source
    /// label "Logging From Prism" and the category name.
    /// </summary>
    public class LoggingForPrism : ILoggerFacade
    {

        public void Log(string message, Category category, Priority priority)
        {
            // Mapping: High and None both give 6, Medium gives 3, Low gives 1; any other value
            // stays 0.
            int priorityLevel = 0;
            if (priority == Priority.High)
            {
                priorityLevel = 6;
            }
            else if (priority == Priority.Low)
            {
                priorityLevel = 1;
            }
            else if (priority == Priority.Medium)
            {
                priorityLevel = 3;
            }
            else if (priority == Priority.None)
            {
                priorityLevel = 6;
            }
            LantenoLoggingCore.Log("Logging From Prism", category.ToString(), message, priorityLevel);


        }
    }
}
