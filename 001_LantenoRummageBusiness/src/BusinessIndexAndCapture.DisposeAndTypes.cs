/*
 * Shuts down the class's background worker threads and declares helpers shared by the rest of the
 * partial class. Dispose handles nine thread fields one after another: it aborts each non-null
 * thread and waits for that abort to take hold before moving to the next. The file also holds a
 * static compiled regex for splitting text into words, a class laid out to match the Win32 memory
 * status structure, and a status enum for worker loops.
 */
using System.Text.RegularExpressions;
using System.Threading;
using Lanteno.Rummage.Interfaces.Other;

namespace Lanteno.Rummage.Business
{
    public partial class BusinessIndexAndCapture : IIndexAndCapture
    {
        /// <summary>
        /// Threads are stopped strictly in sequence, so a worker that is slow to abort holds up the
        /// abort of every thread after it; a null field is skipped.
        /// </summary>
        public void Dispose()
        {
            if (addFileToFileLinkTableQueueThread != null)
            {
                addFileToFileLinkTableQueueThread.Abort();
                // The field is read again on every pass, so the loop also ends if it becomes null;
                // otherwise it spins in 1 ms sleeps until the AbortRequested bit clears, which
                // happens once the thread has actually left the abort-requested state.
                while (addFileToFileLinkTableQueueThread !=
                       null && (addFileToFileLinkTableQueueThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }

            if (basicTaggingQueueThread != null)
            {
                basicTaggingQueueThread.Abort();
                while (basicTaggingQueueThread !=
                       null && (basicTaggingQueueThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }

            if (indexQueueThread != null)
            {
                indexQueueThread.Abort();
                while (indexQueueThread !=
                       null && (indexQueueThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }

            if (cleanQueueQueueThread != null)
            {
                cleanQueueQueueThread.Abort();
                while (cleanQueueQueueThread !=
                       null && (cleanQueueQueueThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }

            if (createAnyMissingTagsInDBQueueThread != null)
            {
                createAnyMissingTagsInDBQueueThread.Abort();
                while (createAnyMissingTagsInDBQueueThread !=
                       null && (createAnyMissingTagsInDBQueueThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }

            if (hashingFileQueueThread != null)
            {
                hashingFileQueueThread.Abort();
                while (hashingFileQueueThread !=
                       null && (hashingFileQueueThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }

            if (backupFileQueueThread != null)
            {
                backupFileQueueThread.Abort();
                while (backupFileQueueThread !=
                       null && (backupFileQueueThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }

            if (DeletingFileQueueThread != null)
            {
                DeletingFileQueueThread.Abort();
                while (DeletingFileQueueThread !=
                       null && (DeletingFileQueueThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }

            // Unlike the earlier threads, this one is aborted last, only after all the queue
            // workers have finished their aborts.
            if (carryOutDbChangesThread != null)
            {
                carryOutDbChangesThread.Abort();
                while (carryOutDbChangesThread !=
                       null && (carryOutDbChangesThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// The pattern matches a single non-word character, so splitting on it gives empty tokens
        /// between adjacent separators; for example, "a, b" splits into "a", "", "b". The regex is
        /// static and compiled once, and every instance shares it.
        /// </summary>
        private static Regex wordSplitRegex = new Regex("\\W", RegexOptions.Compiled);

        #region Processes

        /// <summary>
        /// Sequential layout keeps the fields in declared order, so the class marshals
        /// field-for-field onto the native structure of the same name.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private class MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
            public MEMORYSTATUSEX()
            {
                // The native structure expects its own byte size in this first field before it is
                // filled, so the constructor sets it from the marshalled size of this class.
                this.dwLength = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            }
        }

        /// <summary>
        /// Running is the first member, so it is the enum's default value (0).
        /// </summary>
        private enum LoopStatusEnum
        {
            Running,
            RepeatOnceMore,
            Exit,
            DBOperationPending
        }
        #endregion
    }
}
