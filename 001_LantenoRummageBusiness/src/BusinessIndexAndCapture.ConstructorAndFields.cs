using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Utils.LoggingCore;
using Unity;

namespace Lanteno.Rummage.Business
{
    public partial class BusinessIndexAndCapture : IIndexAndCapture, IDisposable
    {
        #region Constructor

        /// <summary>
        /// The services and settings come from the container, so the model, settings, file type
        /// and indexer modules must have registered them. The capture threads start with the
        /// first StartAllProcesses.
        /// </summary>
        public BusinessIndexAndCapture(IUnityContainer cont)
        {
            container = cont;
            repository = cont.Resolve<IRummageRepository>();
            bus = cont.Resolve<IBusinessUnitFactory>();
            fileTypeService = cont.Resolve<IFileTypeService>();
            fileIndexer = cont.Resolve<IIndexer>();
            fileIndexSearcher = cont.Resolve<IIndexSearcher>();
            fileTxtReader = cont.Resolve<IFileTextReader>();
            settings = cont.Resolve<IRummageSettings>();
            settingsForCapture = cont.Resolve<IFileIndexAndCaptureSettings>();
            indexSettings = cont.Resolve<IFileIndexSettings>();
            parallelForEachSettings = cont.Resolve<IParallelForEachSettings>();
            initialDataLoad = cont.Resolve<IInitialDataLoad>();
            MaxParallelThreadsPerTask = parallelForEachSettings.MaxDegreesOfParallism;
        }

        #endregion

        #region fields

        /// <summary>How long an idle worker sleeps before it looks at FileImport again unasked</summary>
        private const int c_longWaitTimeoutMilliseconds = 60000;

        private IUnityContainer container;
        private IRummageRepository repository;
        private IBusinessUnitFactory bus;
        private IFileTypeService fileTypeService;
        private IIndexer fileIndexer;
        private IIndexSearcher fileIndexSearcher;
        private IFileTextReader fileTxtReader;
        private IRummageSettings settings;
        private IFileIndexAndCaptureSettings settingsForCapture;
        private IFileIndexSettings indexSettings;
        private IParallelForEachSettings parallelForEachSettings;
        private IInitialDataLoad initialDataLoad;
        private IRummageProgress statusManager;

        // The worker threads, one per stage, and the thread that writes their results.
        private Thread hashingFileQueueThread;
        private Thread DeletingFileQueueThread;
        private Thread backupFileQueueThread;
        private Thread addFileToFileLinkTableQueueThread;
        private Thread basicTaggingQueueThread;
        private Thread indexQueueThread;
        private Thread cleanQueueQueueThread;
        private Thread createAnyMissingTagsInDBQueueThread;
        private Thread carryOutDbChangesThread;

        // Set to wake an idle thread; the thread resets it after waking.
        private ManualResetEvent hashingFileThreadwh = new ManualResetEvent(false);
        private ManualResetEvent deletingFileThreadwh = new ManualResetEvent(false);
        private ManualResetEvent backupFileThreadwh = new ManualResetEvent(false);
        private ManualResetEvent addFileToFileLinkTableThreadwh = new ManualResetEvent(false);
        private ManualResetEvent basicTaggingThreadwh = new ManualResetEvent(false);
        private ManualResetEvent indexThreadwh = new ManualResetEvent(false);
        private ManualResetEvent cleanQueueThreadwh = new ManualResetEvent(false);
        private ManualResetEvent createAnyMissingTagsInDBThreadwh = new ManualResetEvent(false);
        private ManualResetEvent carryOutDbChangesThreadwh = new ManualResetEvent(false);

        // Reset by a stage before it queues its results, set by the DB thread once they are written.
        private ManualResetEvent ewhHash = new ManualResetEvent(true);
        private ManualResetEvent ewhDelete = new ManualResetEvent(true);
        private ManualResetEvent ewhBackup = new ManualResetEvent(true);
        private ManualResetEvent ewhlink = new ManualResetEvent(true);
        private ManualResetEvent ewhBasicTagging = new ManualResetEvent(true);
        private ManualResetEvent ewhIndex = new ManualResetEvent(true);
        private ManualResetEvent ewhCleanup = new ManualResetEvent(true);
        private ManualResetEvent ewhCreateSharedTags = new ManualResetEvent(true);

        /// <summary>The pause gate: reset while paused, so a paused thread waits on it</summary>
        private ManualResetEvent ewh = new ManualResetEvent(true);
        private bool pauseThread = false;
        private bool abortAllThreads = false;
        private bool indexAndCaptureStarted = false;
        private bool retryingFailedImportJobs = false;
        private ThreadPriority workerThreadPriority = ThreadPriority.BelowNormal;
        private readonly object lock_CallProcess = new object();

        /// <summary>Workers a stage may run at once over its files; 0 runs them one by one</summary>
        private int MaxParallelThreadsPerTask { get; set; }

        private LoopStatusEnum hashLoopStatus;
        private LoopStatusEnum deleteLoopStatus;
        private LoopStatusEnum backupLoopStatus;
        private LoopStatusEnum addFileToFileLinkTableLoopStatus;
        private LoopStatusEnum basicTagLoopStatus;
        private LoopStatusEnum indexLoopStatus;
        private LoopStatusEnum cleanLoopStatus;
        private LoopStatusEnum sharedTagsLoopStatus;

        /// <summary>The stages' results waiting for the DB thread</summary>
        private ConcurrentQueue<MultiThreadObjectChangesTransfer> fileImportChanges = new ConcurrentQueue<MultiThreadObjectChangesTransfer>();

        // The results of a stage's pass, keyed by FileImport Oid.
        private ConcurrentDictionary<int, Tuple<bool, string>> hashDict;
        private ConcurrentDictionary<int, Tuple<bool, string>> DeleteDict;
        private ConcurrentDictionary<int, Tuple<bool, string>> backupFileDict;
        private ConcurrentDictionary<int, bool> indexDict;
        private ConcurrentDictionary<int, bool> cleanupDict;
        private ConcurrentDictionary<string, Tuple<bool, ISimpleFileLink, IBaseTag>> tagIds;

        /// <summary>Free space on the repository's drive when backing up began; below 0 until read</summary>
        private long initialSpaceOnHardDisk = -1;

        #endregion

        #region Thread control

        /// <summary>
        /// Starts the named background thread on the first call, and after it has ended; while it
        /// runs, wakes it by setting its wait handle.
        /// </summary>
        private void CallProcess(ref Thread processThread, ThreadStart process, string threadName, EventWaitHandle wakeHandle, bool useWorkerThreadPriority = true)
        {
            lock (lock_CallProcess)
            {
                if (processThread == null || !processThread.IsAlive)
                {
                    processThread = new Thread(process);
                    processThread.Name = threadName;
                    processThread.IsBackground = true;
                    if (useWorkerThreadPriority)
                    {
                        processThread.Priority = workerThreadPriority;
                    }
                    processThread.Start();
                }
                else
                {
                    wakeHandle.Set();
                }
            }
        }

        /// <summary>
        /// Called by a stage before it reads FileImport. While results of this stage still wait in
        /// the queue, the DB thread is woken and the stage waits until they are written, then
        /// returns true so the stage starts its pass again with the rows as they now are.
        /// </summary>
        private bool StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum operation, EventWaitHandle dbDoneHandle, string method, string message, bool logWhenWaiting = false)
        {
            if (!fileImportChanges.Any(x => x.MainFieldChangeType == operation))
            {
                return false;
            }
            if (logWhenWaiting && LantenoLoggingCore.SendToDebugView)
            {
                LantenoLoggingCore.Log("BusinessIndexAndCapture", method, message, LogLevels.Diagnostic);
            }
            CallProcessDBChangesAsync();
            dbDoneHandle.WaitOne(c_longWaitTimeoutMilliseconds);
            return true;
        }

        /// <summary>
        /// Starts the capture: every stage thread is started, or woken if it runs already.
        /// </summary>
        private void StartIndexAndCaptureThreads()
        {
            indexAndCaptureStarted = true;
            ProcessQueue();
        }

        /// <summary>
        /// Starts or wakes each stage, so each looks in FileImport for its work. The backup stage
        /// is old code (its loop throws on every file), so it is not started.
        /// </summary>
        private void ProcessQueue()
        {
            CallProcessHashingFileQueueAsync();
            CallProcessDeletingFileQueueAsync();
            CallProcess(ref createAnyMissingTagsInDBQueueThread, ProcessCreateAnyMissingSharedTagsInDB, "RummageCreateSharedTagsThread", createAnyMissingTagsInDBThreadwh);
            CallProcessAddFileToFileLinkTableQueueAsync();
            CallProcessBasicTaggingQueueAsync();
            CallProcessIndexFileQueueAsync();
            CallProcessCleanQueueAsync();
            CallProcessDBChangesAsync();
        }

        #endregion
    }
}
