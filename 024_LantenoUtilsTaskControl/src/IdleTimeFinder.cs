/*
 * Finds how long it has been since the last keyboard or mouse input by comparing the tick count
 * from Win32 GetLastInputInfo with Environment.TickCount. The throttling method then yields the
 * thread whenever input came within the last 30 seconds.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Lanteno.Utils.LoggingCore;


namespace Lanteno.Utils.TaskControl {
    public class IdleTimeFinder {
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();


        public static uint GetIdleTime() {
            // GetLastInputInfo requires cbSize to be set to the struct size before the call.
            var info = new LASTINPUTINFO {cbSize = (uint) Marshal.SizeOf(new LASTINPUTINFO())};
            GetLastInputInfo(ref info);
            // Unsigned subtraction gives the right difference even after the tick counter wraps: 5
            // minus 4294967291 yields 10.
            return ((uint) Environment.TickCount - info.dwTime);
        }

        public static long GetLastInputTime() {
            var info = new LASTINPUTINFO {cbSize = (uint) Marshal.SizeOf(new LASTINPUTINFO())};
            if (!GetLastInputInfo(ref info)) {
                throw new Exception(GetLastError().ToString());
            }
            return info.dwTime;
        }

        public static void SleepProcessIfUsingToMuchCPUAndUserUsingComputer() {
            // The threshold is in milliseconds, so this means input within the last 30 seconds.
            if (GetIdleTime() < 30000) {
                if (LantenoLoggingCore.SendToDebugView) {
                    Trace.WriteLine("User activity ");
                }

                // Yield only gives up the rest of this time slice to another ready thread; it does
                // not sleep.
                Thread.Yield();
                return;
            }
            if (LantenoLoggingCore.SendToDebugView) {
                Trace.WriteLine("idle ");
            }
        }
    }

    /// <summary>
    /// Field order matches the Win32 struct: the struct size, then the tick count at the last
    /// input.
    /// </summary>
    internal struct LASTINPUTINFO {
        public uint cbSize;
        public uint dwTime;
    };
}
