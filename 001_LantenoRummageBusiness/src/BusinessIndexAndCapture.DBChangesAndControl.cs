/*
 * Runs the database-writing side of the capture pipeline and the controls around it. Worker stages
 * post result batches into the `fileImportChanges` queue. `ProcessDBChangesQueue` drains that
 * queue on its own thread. It writes each batch to `FileImport` records in a separate unit of
 * work, signals the wait handle of the stage that produced the batch, and starts the stages that
 * follow. `CheckStatusWithDBAndSynch` then recounts pending rows: it either restarts the worker
 * threads or soft-deletes the remaining incomplete rows and refreshes the totals. Pausing and
 * resuming share the `ewh` handle and the `pauseThread` flag, and the progress manager is resolved
 * lazily.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.LoggingCore;
using Unity;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Other;
using System.Text.RegularExpressions;

namespace Lanteno.Rummage.Business
{
    public partial class BusinessIndexAndCapture : Lanteno.Rummage.Interfaces.Other.IIndexAndCapture, IDisposable
    {
        #region fields and properties

        /// <summary>The progress manager, resolved from the container when first needed </summary>
        public IRummageProgress StatusManager
        {
            // Resolution runs only while `statusManager` is still null. If every attempt fails the
            // getter returns null, and the next read tries again. There is no delay between
            // attempts.
            get
            {
                if (statusManager == null)
                {
                    int count = 0;
                    bool gotObject = false;
                    // set up status manager
                    while (true)
                    {
                        try
                        {
                            if (container.IsRegistered<IRummageProgress>())
                            {
                                statusManager = container.Resolve<IRummageProgress>();
                                gotObject = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed resolve is only logged at diagnostic level. The loop then
                            // counts it as a failed attempt and tries again.
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "StatusManager", "Registration Failure but can be expected in most scenerios " + ex.ToString(), LogLevels.Diagnostic);
                        }

                        if (gotObject)
                            break;

                        // The test runs after the increment, so at most five attempts are made.
                        // Tracing `count`: it is 0, 1, 2 and 3 on the first four failures and the
                        // loop continues; at 4 the test is true and the loop stops.
                        if (count++ > 3)
                            break;
                    }

                    // This sits inside the null branch, so the completion handler is attached
                    // once, to the instance that was resolved, and never again on later reads.
                    if (statusManager != null)
                        statusManager.IndexingComplete += statusManager_IndexingComplete;
                }

                return statusManager;
            }
        }

        /// <summary>
        /// This runs on whichever thread the progress manager raises `IndexingComplete` from, not
        /// on the DB-changes thread.
        /// </summary>
        void statusManager_IndexingComplete(object sender, EventArgs e)
        {
            FinishedIndexing();
        }

        /// <summary>
        /// Resets the operation state, reinitialises the searcher, recounts pending rows and then
        /// closes the indexer. The recount may restart the worker threads or soft-delete leftover
        /// rows. If any step throws, the exception still reaches the event raiser, after the unit
        /// of work is disposed.
        /// </summary>
        private void FinishedIndexing()
        {
            IUnitOfWork uow = null;
            try
            {
                settingsForCapture.CurrentMajorOperation = MajorOperation.NoAction;
                settingsForCapture.CurrentMinorOperation = MinorOperation.Done;

                // This must be cleared before the recount below. `CheckStatusWithDBAndSynch` picks
                // its count query from this flag, and once it is false that query leaves out rows
                // that already failed.
                this.retryingFailedImportJobs = false;
                this.fileIndexSearcher.ReInitSearcher();

                uow = repository.GetNewUnitOfWork();
                this.CheckStatusWithDBAndSynch(uow);

                fileIndexer.CloseDownIndexer();

                // do a GC
                System.GC.Collect();
            }
            finally
            {
                // The finally block disposes the unit of work even when the recount or the indexer
                // shutdown throws.
                if (uow != null)
                {
                    uow.Dispose();
                    uow = null;
                }
            }
        }


        /// <summary>
        /// Records the file's `Oid` in `cleanupDict` with true, or with false if the first add
        /// throws. `TryAdd` leaves an existing entry unchanged, so a repeated `Oid` keeps whichever
        /// value it was first given.
        /// </summary>
        private void ProcessCleanQueueLoop(IFileImport imp)
        {
            if (LantenoLoggingCore.SendToDebugView)
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessCLeanQueueLoop", " Start Clean File: " + imp.Oid + "-" + imp.FullFileNameForImport, LogLevels.Diagnostic);

            try
            {
                cleanupDict.TryAdd(imp.Oid, true);
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessCleanQueueLoop", "Clean Error: " + imp.Oid + "-" + imp.FullFileNameForImport + " " + ex.ToString(), LogLevels.Diagnostic);
                cleanupDict.TryAdd(imp.Oid, false);
            }

            if (LantenoLoggingCore.SendToDebugView)
            {
                // `NumberOfOutStandingTasks` opens its own unit of work and queries the database
                // on every read, so this debug line costs a database round trip.
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessCleanQueueLoop ", "Oustanding Tasks: " + NumberOfOutStandingTasks.ToString(), LogLevels.Diagnostic);
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessCleanQueueLoop ", "End Clean File: " + imp.Oid + "-" + imp.FullFileNameForImport, LogLevels.Diagnostic);
            }
        }


        /// <summary> Create an thread to process this file </summary>
        public void CallProcessDBChangesAsync()
        {
            // The thread field is passed by reference so that `CallProcess` can assign it. The
            // loop, a thread name and the wait handle are passed along with it. The loop sleeps on
            // that handle between passes.
            CallProcess(ref carryOutDbChangesThread, ProcessDBChangesQueue, "RummageProcessDBChangesThread", carryOutDbChangesThreadwh, false);
        }

        #endregion

        #region Threaded Queued Process loops

        /// <summary>
        /// Runs until `abortAllThreads` is set. Each pass drains the queue completely. A negative
        /// `ObjectID` marks a batch result keyed by `FileImport` oid, and any other value marks a
        /// change to one record. After the drain comes an optional recount, then a wait on
        /// `carryOutDbChangesThreadwh` of up to `c_longWaitTimeoutMilliseconds`. An exception is
        /// logged and skips the rest of the pass, including the wait, so the next pass starts at
        /// once.
        /// </summary>
        private void ProcessDBChangesQueue()
        {
            MultiThreadObjectChangesTransfer dataToUpdate = null;

            while (!abortAllThreads)
            {
                try
                {
                    // A foreground thread keeps the process alive while it runs, so process exit
                    // does not cut off a write that is under way. The thread goes back to
                    // background once idle, and the finally block does the same on error.
                    carryOutDbChangesThread.IsBackground = false;

                    if (LantenoLoggingCore.SendToDebugView)
                        LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue ", "Started putting in DB Changes Queue", LogLevels.Diagnostic);

                    dataToUpdate = null;

                    IUnitOfWork uow;
                    // `checkStatus` gathers requests from every item in the pass and is acted on
                    // once, after the queue is empty.
                    bool checkStatus = false;
                    while (fileImportChanges.Count > 0)
                    {
                        // `TryDequeue` leaves `dataToUpdate` null when the queue turned out empty.
                        // The null check below then skips that iteration.
                        fileImportChanges.TryDequeue(out dataToUpdate);
                        if (dataToUpdate != null)
                        {
                            // Each item gets its own unit of work. It is disposed after the
                            // follow-up stages have been started.
                            uow = repository.GetNewUnitOfWork();

                            // Each case sets at most one of these flags. After the switch they
                            // decide which stages to start next; a null payload sets none of them.
                            bool createDuplicate = false;
                            bool createFileLink_ForFiles = false;
                            bool createFileCleanUp = false;
                            bool createFileTagging = false;
                            bool CreatedRequiredSupportingRecords = false;
                            bool cleanupIndexed = false;

                            // if the track change has a negative objectid it refers to a batch operation of some kind
                            if (dataToUpdate.ObjectID < 0)
                            {
                                // The pause takes effect between items. The thread blocks here
                                // until `StartAllProcesses` sets `ewh`.
                                if (pauseThread)
                                {
                                    ewh.WaitOne();
                                }                                

                                // Check what it is
                                switch (dataToUpdate.MainFieldChangeType)
                                {
                                    // The payload is the batch start time. The update flags every
                                    // unfinished, undeleted row of that batch whose
                                    // supporting-record flag is still null and whose state is not
                                    // `NeedsReplaced`. The number of rows changed is then taken
                                    // off the files-to-related-tags counter.
                                    case FileImportDBOperationEnum.CreatedRequiredSupportingRecords:
                                        {
                                            // This `break` leaves the switch, so a null payload
                                            // only ends with the unit of work being disposed.
                                            if (dataToUpdate.MainFieldChangeData == null)
                                                break;

                                            DateTime filterDate = (DateTime)dataToUpdate.MainFieldChangeData;

                                            // causes the non completed and previously hashed items to get picked up and processed.
                                            uow.BeginTransaction();
                                            string sqlReGenerateStalledProcessing = "update FileImport set CreatedRequiredSupportingRecords=1 where BatchStartDateTime=@bdate and IsDeletedLANTENO = 0 and IsCompleted = 0 and CreatedRequiredSupportingRecords is null and FileChangeState != @fs";
                                            string[] parmnames = {"@bdate", "@fs"};
                                            object[] argss = { filterDate, (int)EnumFileChangeState.NeedsReplaced };
                                            // The count comes from the update itself. It is used
                                            // for the decrement below whether or not the commit
                                            // succeeds.
                                            int numberOfNonAFolderFilesNotAlreadyCompletedProcessingWithRequiredOnBatchRunInDb = uow.ExecuteNonQuery(sqlReGenerateStalledProcessing, parmnames, argss);
                                            try
                                            {
                                                // A failed commit is logged and rolled back. The
                                                // case still goes on to signal its handle and set
                                                // its follow-up flag.
                                                uow.CommitTransaction();
                                            }
                                            catch
                                            {
                                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction1 ", LogLevels.Diagnostic);
                                                uow.RollbackTransaction();
                                            }

                                            // A null `StatusManager`, after failed resolution,
                                            // skips the counter update here.
                                            if (this.StatusManager != null)
                                                this.StatusManager.DecrementFilesToRelatedTags(numberOfNonAFolderFilesNotAlreadyCompletedProcessingWithRequiredOnBatchRunInDb);

                                            CreatedRequiredSupportingRecords = true;
                                            // Releases anything waiting on `ewhCreateSharedTags`,
                                            // now that this batch's rows are flagged.
                                            ewhCreateSharedTags.Set();                                            
                                        }
                                        break;

                                    case FileImportDBOperationEnum.FileTagging:
                                        {
                                            if (dataToUpdate.MainFieldChangeData == null)
                                                break;

                                            // The payload is a list of `FileImport` oids. Each
                                            // record loaded is marked as having had its basic tag
                                            // search.
                                            List<int> objlistoids = (List<int>)dataToUpdate.MainFieldChangeData;
                                            foreach (int oid in objlistoids)
                                            {
                                                IFileImport fileToUpdate = uow.GetObjectByKey<IFileImport>(oid);
                                                fileToUpdate.DoneBasicSearchForTags = true;
                                            }

                                            // The flag is set before the commit, so the clean-up
                                            // stage is started even if the commit is rolled back.
                                            createFileTagging = true;
                                            try
                                            {
                                                uow.CommitChanges();
                                            }
                                            catch
                                            {
                                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction2 ", LogLevels.Diagnostic);
                                                uow.RollbackTransaction();
                                            }

                                            ewhBasicTagging.Set();
                                        }
                                        

                                        break;
                                    case FileImportDBOperationEnum.FileLinkCreation:
                                        {

                                            if (dataToUpdate.MainFieldChangeData == null)
                                                break;

                                            // The payload maps `FileImport` oid to `FileLink` oid.
                                            // For example, the pair 42→7 loads link 7 and attaches
                                            // it to import 42. A pair whose link record is not
                                            // found is skipped, and that import stays unlinked.
                                            Dictionary<int, int> linkdateFilelinkoiddictionary = (Dictionary<int, int>)dataToUpdate.MainFieldChangeData;
                                            foreach (KeyValuePair<int, int> kvp in linkdateFilelinkoiddictionary)
                                            {
                                                IFileLink ifileLink = uow.GetObjectByKey<IFileLink>(kvp.Value);
                                                if (ifileLink == null)
                                                    continue;

                                                IFileImport ifileToUpdate = uow.GetObjectByKey<IFileImport>(kvp.Key);
                                                ifileToUpdate.IFileLink = ifileLink;
                                                ifileToUpdate.DoneFileLink = true;
                                                // The link record now holds the NTFS link path
                                                // too, so the row leaves the file-link queue.
                                                ifileToUpdate.CreatedNTFSLink = true;
                                            }

                                            try
                                            {
                                                uow.CommitChanges();
                                            }
                                            catch
                                            {
                                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction3 ", LogLevels.Diagnostic);
                                                uow.RollbackTransaction();
                                            }

                                            ewhlink.Set();

                                            // Once links are stored, the follow-up starts tagging
                                            // and indexing.
                                            createFileCleanUp = true;

                                        }
                                        break;
                                    case FileImportDBOperationEnum.FileBackedUp:
                                        {
                                            // The payload maps `FileImport` oid to a pair of
                                            // backed-up flag and path. Both parts are stored
                                            // whatever the flag says, and the path becomes the one
                                            // used for later processing.
                                            ConcurrentDictionary<int, Tuple<bool, string>> resultsDic = (ConcurrentDictionary<int, Tuple<bool, string>>)dataToUpdate.MainFieldChangeData;
                                            foreach (KeyValuePair<int, Tuple<bool, string>> kvp in resultsDic)
                                            {
                                                IFileImport ifileToUpdate = uow.GetObjectByKey<IFileImport>(kvp.Key);
                                                ifileToUpdate.BackedUpFile = kvp.Value.Item1;
                                                ifileToUpdate.FullFileNameToUseDuringProcessing = kvp.Value.Item2;
                                            }

                                            resultsDic = null;

                                            try
                                            {
                                                uow.CommitChanges();
                                            }
                                            catch
                                            {
                                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction4 ", LogLevels.Diagnostic);
                                                uow.RollbackTransaction();
                                            }

                                            // Once backups are recorded, the follow-up starts the
                                            // file-link, tagging and indexing stages.
                                            createDuplicate = true;

                                            ewhBackup.Set();
                                        }
                                        

                                        break;


                                    case FileImportDBOperationEnum.FileDeleted:
                                        {
                                            // Only a true flag marks the record completed. A false
                                            // one leaves the row unchanged and still pending.
                                            ConcurrentDictionary<int, Tuple<bool, string>> resultsDic = (ConcurrentDictionary<int, Tuple<bool, string>>)dataToUpdate.MainFieldChangeData;
                                            foreach (KeyValuePair<int, Tuple<bool, string>> kvp in resultsDic)
                                            {
                                                IFileImport ifileToUpdate = uow.GetObjectByKey<IFileImport>(kvp.Key);
                                                // A deleted source file is treated as finished
                                                // rather than failed, so it drops out of the
                                                // outstanding counts; one whose removal failed is
                                                // kept, so it is tried again.
                                                if (kvp.Value.Item1)
                                                    ifileToUpdate.IsCompleted = true;
                                            }

                                            resultsDic = null;

                                            try
                                            {
                                                uow.CommitChanges();
                                            }
                                            catch
                                            {
                                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction Delete ", LogLevels.Diagnostic);
                                                uow.RollbackTransaction();
                                            }

                                            // Releases anything waiting on `ewhDelete` before the
                                            // later stages are started.
                                            ewhDelete.Set();
                                            // A file of the same path waits in the file-link
                                            // stage for this delete.
                                            createFileLink_ForFiles = true;
                                        }


                                        break;

                                    case FileImportDBOperationEnum.FileHashed:
                                        {
                                            // The payload maps oid to a pair of success flag and
                                            // hash. On success the hash is stored, and a non-blank
                                            // hash resets `FailureCount` to 0.
                                            ConcurrentDictionary<int, Tuple<bool, string>> resultsDic = (ConcurrentDictionary<int, Tuple<bool, string>>)dataToUpdate.MainFieldChangeData;
                                            foreach (KeyValuePair<int, Tuple<bool, string>> kvp in resultsDic)
                                            {
                                                IFileImport ifileToUpdate = uow.GetObjectByKey<IFileImport>(kvp.Key);
                                                if (kvp.Value.Item1)
                                                {
                                                    ifileToUpdate.HashOfFile = kvp.Value.Item2;
                                                    if (!String.IsNullOrWhiteSpace(kvp.Value.Item2))
                                                        ifileToUpdate.FailureCount = 0;

                                                    // The processing path is rebuilt from the import
                                                    // folder, name and extension. For example, folder
                                                    // `C:\in`, name `report` and an extension stored as
                                                    // `.pdf` give `C:\in\report.pdf`.
                                                    ifileToUpdate.FullFileNameToUseDuringProcessing = Path.Combine(ifileToUpdate.FilePathForImport, ifileToUpdate.FileNameForImport + ifileToUpdate.FileExtensionForImport);
                                                }
                                                else
                                                {
                                                    // A failed hash triggers a recount at the end of the
                                                    // pass. It also removes the file from four
                                                    // downstream counters and raises `FailureCount`.
                                                    // With `FailureCount` at 1 or more, the normal
                                                    // recount query leaves the row out unless its other
                                                    // conditions still hold.
                                                    checkStatus = true;
                                                    
                                                    this.StatusManager.DecrementFilesToCreateFileLinks();
                                                    this.StatusManager.DecrementFilesToCleanUp();
                                                    this.StatusManager.DecrementFilesToIndexWithLucene();
                                                    this.StatusManager.DecrementFilesToBasicIndex();

                                                    ifileToUpdate.FailureCount = ifileToUpdate.FailureCount + 1;
                                                }
                                            }

                                            resultsDic = null;

                                            try
                                            {
                                                uow.CommitChanges();
                                            }
                                            catch
                                            {
                                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction6 ", LogLevels.Diagnostic);
                                                uow.RollbackTransaction();
                                            }
                                            ewhHash.Set();
                                            createFileLink_ForFiles = true;

                                        }


                                        break;

                                    case FileImportDBOperationEnum.FileIndexed:
                                        {
                                            // The payload maps oid to whether content was stored
                                            // in the index. False means the file had no content,
                                            // which still triggers the end-of-pass recount.
                                            ConcurrentDictionary<int, bool> resultsDic = (ConcurrentDictionary<int, bool>)dataToUpdate.MainFieldChangeData;
                                            foreach (KeyValuePair<int, bool> kvp in resultsDic)
                                            {
                                                IFileImport ifileToUpdate = uow.GetObjectByKey<IFileImport>(kvp.Key);
                                                ifileToUpdate.StoredInContentsInIndex = kvp.Value;
                                                if (kvp.Value == false)
                                                {
                                                    // means doent have any content so not really an error, just need to know later.
                                                    checkStatus = true;
                                                }
                                            }

                                            resultsDic = null;

                                            try
                                            {
                                                // The order is: index commit, database commit, then
                                                // optimize. All three share one catch, so a throw
                                                // from any of them is logged and followed by
                                                // `RollbackTransaction`.
                                                fileIndexer.CommitIndexChanges();
                                                uow.CommitChanges();
                                                fileIndexer.Optimize();
                                            }
                                            catch
                                            {
                                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction7 ", LogLevels.Diagnostic);
                                                uow.RollbackTransaction();
                                            }
                                            ewhIndex.Set();
                                            // Once indexing is recorded, the follow-up starts the
                                            // clean queue.
                                            cleanupIndexed = true;

                                        }
                                        break;


                                    case FileImportDBOperationEnum.FileCleanedUp:
                                        {
                                            // Every record in the payload is marked completed,
                                            // whatever its bool value is.
                                            ConcurrentDictionary<int, bool> resultsDic = (ConcurrentDictionary<int, bool>)dataToUpdate.MainFieldChangeData;
                                            foreach (KeyValuePair<int, bool> kvp in resultsDic)
                                            {
                                                IFileImport ifileToUpdate = uow.GetObjectByKey<IFileImport>(kvp.Key);
                                                ifileToUpdate.IsCompleted = true;
                                            }

                                            try
                                            {
                                                uow.CommitChanges();
                                                // The clean-up counter is reduced by the number of
                                                // payload entries, and only after the commit
                                                // succeeds.
                                                this.StatusManager.DecrementFilesToCleanUp(resultsDic.Count);
                                            }
                                            catch
                                            {
                                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction8 ", LogLevels.Diagnostic);
                                                uow.RollbackTransaction();
                                            }

                                            resultsDic = null;

                                            ewhCleanup.Set();


                                            // The recount reuses this item's unit of work. It
                                            // either restarts the worker threads or soft-deletes
                                            // leftover rows and refreshes the totals.
                                            CheckStatusWithDBAndSynch(uow);
                                        }
                                        

                                        break;


                                }
                            }
                            else
                            {
                                // nornmal track changes based on a fileimport record.
                                IFileImport ifileToUpdate = uow.GetObjectByKey<IFileImport>(dataToUpdate.ObjectID);
                                // A record that no longer exists is skipped silently.
                                if (ifileToUpdate != null)
                                {
                                    // Single-record changes honour the same pause as batch
                                    // changes.
                                    if (pauseThread)
                                    {
                                        ewh.WaitOne();
                                    }

                                    // Only `FileCompression` is handled here. Any other change
                                    // type throws, which ends the pass in the outer catch; items
                                    // still queued wait for the next pass.
                                    switch (dataToUpdate.MainFieldChangeType)
                                    {
                                        case FileImportDBOperationEnum.FileCompression:
                                            {
                                                ifileToUpdate.CompressedFile = true;
                                                
                                                try
                                                {
                                                    uow.CommitChanges();
                                                }
                                                catch
                                                {
                                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Rolling Back Transaction10 ", LogLevels.Diagnostic);
                                                    uow.RollbackTransaction();
                                                }
                                            }

                                            break;

                                        default:
                                            throw new Exception("Missing case");
                                    }
                                }
                            }

                            // The `CallProcess...Async` methods below start or wake the named
                            // stages. Several flags lead to the same stages, but each case sets at
                            // most one flag, so at most one of these blocks runs per item.
                            if (createDuplicate)
                            {
                                if (LantenoLoggingCore.SendToDebugView)
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "BackedUp set so calling filelink add and compress ", LogLevels.Diagnostic);

                                CallProcessAddFileToFileLinkTableQueueAsync();
                                CallProcessBasicTaggingQueueAsync();
                                CallProcessIndexFileQueueAsync();
                            }

                            if (createFileLink_ForFiles)
                            {
                                if (LantenoLoggingCore.SendToDebugView)
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "HashFile Set So calling Backup File and Create NTFS Links", LogLevels.Diagnostic);
                                CallProcessAddFileToFileLinkTableQueueAsync();
                                CallProcessBasicTaggingQueueAsync();

                                CallProcessIndexFileQueueAsync();

                            }

                            if (createFileCleanUp)
                            {
                                if (LantenoLoggingCore.SendToDebugView)
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Add File Link  Set So calling Basic Tagging and Index", LogLevels.Diagnostic);

                                CallProcessBasicTaggingQueueAsync();
                                CallProcessIndexFileQueueAsync();
                            }

                            if (createFileTagging)
                            {
                                if (LantenoLoggingCore.SendToDebugView)
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Basic Tagging Set So calling Process Thumbnail", LogLevels.Diagnostic);
                                // Once tagging is recorded, the follow-up starts the clean queue.
                                CallProcessCleanQueueAsync();
                            }

                            // After the stalled batch rows have been flagged, indexing and tagging
                            // are started so they pick those rows up.
                            if (CreatedRequiredSupportingRecords)
                            {
                                // have finished this so do the next step
                                CallProcessIndexFileQueueAsync();
                                CallProcessBasicTaggingQueueAsync();
                            }

                            if (cleanupIndexed)
                            {
                                // have finished this so do the next step
                                if (LantenoLoggingCore.SendToDebugView)
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Indexed Link Set So calling Process Clean Queue", LogLevels.Diagnostic);
                                CallProcessCleanQueueAsync();
                            }
                            uow.Dispose();
                        }
                    }

                    // At most one recount per pass, in a fresh unit of work, when a hash failed or
                    // a file was indexed with no content.
                    if (checkStatus)
                    {
                        uow = repository.GetNewUnitOfWork();
                        this.CheckStatusWithDBAndSynch(uow);
                        uow.Dispose();
                    }

                    // The queue is empty, so the thread can be background again while it waits.
                    carryOutDbChangesThread.IsBackground = true;
                    if (LantenoLoggingCore.SendToDebugView)
                        LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Ended Checking DB for Changes", LogLevels.Diagnostic);

                    // free up memory
                    dataToUpdate = null;
                    // The displayed status is refreshed once per pass, after all items are
                    // written.
                    this.StatusManager.RefreshStatus(false);
                    
                    // The wait ends when the handle is signalled or the timeout elapses. The reset
                    // makes the next wait block again. A signal cleared here loses no work,
                    // because the next pass checks the queue itself.
                    carryOutDbChangesThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);

                    carryOutDbChangesThreadwh.Reset();
                    

                }
                catch (Exception ex)
                {
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDBChangesQueue", "Process DB Changes Error:" + ex.ToString(), LogLevels.Diagnostic);
                }
                finally
                {
                    carryOutDbChangesThread.IsBackground = true;
                }
            }
        }

        /// <summary>
        /// Counts the rows still pending. In retry mode every unfinished, undeleted row counts.
        /// Otherwise only rows with no failures, rows lacking the supporting-record flag, or rows
        /// with `FileChangeState` 3 count. If any are pending the worker threads are started; if
        /// none are, every unfinished, undeleted row is soft-deleted. For example, outside retry
        /// mode a row with `FailureCount` 2, its flag set and another state is not counted, so if
        /// it is all that remains it gets `IsDeletedLANTENO` set.
        /// </summary>
        private void CheckStatusWithDBAndSynch(IUnitOfWork uow)
        {
            int numberOfFIleImportRecordsProcessing;
            if (retryingFailedImportJobs)
            {
                // If the scalar cannot be parsed, `TryParse` leaves 0. That case is treated as
                // nothing pending and takes the soft-delete path.
                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where IsCompleted = 0 AND IsDeletedLANTENO = 0").ToString(), out numberOfFIleImportRecordsProcessing);
            }
            else
            {
                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where (FailureCount < 1 OR CreatedRequiredSupportingRecords is null OR FileChangeState = 3) AND IsCompleted = 0 AND IsDeletedLANTENO = 0").ToString(), out numberOfFIleImportRecordsProcessing);
            }

            if (numberOfFIleImportRecordsProcessing > 0)
            {
                if (LantenoLoggingCore.SendToDebugView)
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "CheckStatusWithDBAndSynch", "Calling StartIndexand Capture, Still files to process " + numberOfFIleImportRecordsProcessing, LogLevels.Diagnostic);

                StartIndexAndCaptureThreads();
            }
            else
            {
                // all done need to remove any still marked processing that havent (for some reason) beenset to completed
                try
                {
                    IQueryable<IFileImport> list = repository.GetIQuerableListOfRecords<IFileImport>(uow);
                    // The filter stays a query until the loop enumerates it. Every match is
                    // flagged, and all of them are committed together.
                    list = list.Where(t => t.IsCompleted == false && t.IsDeletedLANTENO == false);
                                        
                    foreach (IFileImport fi in list)
                    {
                        fi.IsDeletedLANTENO = true;
                    }

                    uow.CommitChanges();
                }
                catch (Exception ex)
                {
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "CheckStatusWithDBAndSynch", "Rolling Back Transaction:" + ex.ToString(), LogLevels.Diagnostic);
                    // After a rollback the method still refreshes the totals and the status.
                    uow.RollbackTransaction();
                }

                if (LantenoLoggingCore.SendToDebugView)
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "CheckStatusWithDBAndSynch", "All done so progress bar should disappear", LogLevels.Diagnostic);
                if (this.StatusManager != null)
                {
                    this.StatusManager.UpdateProgressTotalsFromDB();
                }
            }
            this.StatusManager.RefreshStatus(false);
        }

        #endregion

        #region control methods

        /// <summary>Pause background processing </summary>
        public void PauseAllProcesses()
        {
            // The handle is reset before the flag is set. A worker that then sees `pauseThread` as
            // true finds the handle closed and blocks on it.
            ewh.Reset();
            this.pauseThread = true;
        }


        /// <summary>Resume background processing </summary>
        public void StartAllProcesses()
        {
            // The first call starts the threads and, once a first scan has been done, watches its
            // folders (the start's call); every call releases the pause.
            if (!indexAndCaptureStarted)
            {
                // Starting the threads runs only while `indexAndCaptureStarted` is false. The
                // folder watcher is set up only when a full drive scan time is already recorded.
                this.StartIndexAndCaptureThreads();
                if (settingsForCapture.LastUTCDateTimeDrivesFullyScanned.HasValue)
                    InitWatcher();
            }
            // The flag is cleared before the handle is set, so waiting workers and workers
            // reaching the check both proceed.
            this.pauseThread = false;
            ewh.Set();
        }

        /// <summary>
        /// Setting this property to a new value applies it to each worker thread that exists now;
        /// setting the same value does nothing. `carryOutDbChangesThread` is not among the threads
        /// updated.
        /// </summary>
        public ThreadPriority WorkerThreadPriority
        {
            get { return workerThreadPriority; }
            set
            {
                if (workerThreadPriority != value)
                {
                    workerThreadPriority = value;
                    if (DeletingFileQueueThread != null)
                        DeletingFileQueueThread.Priority = workerThreadPriority;
                    if (backupFileQueueThread != null)
                        backupFileQueueThread.Priority = workerThreadPriority;
                    if (hashingFileQueueThread != null)
                        hashingFileQueueThread.Priority = workerThreadPriority;
                    if (addFileToFileLinkTableQueueThread != null)
                        addFileToFileLinkTableQueueThread.Priority = workerThreadPriority;
                    if (basicTaggingQueueThread != null)
                        basicTaggingQueueThread.Priority = workerThreadPriority;
                    if (cleanQueueQueueThread != null)
                        cleanQueueQueueThread.Priority = workerThreadPriority;
                    if (createAnyMissingTagsInDBQueueThread != null)
                        createAnyMissingTagsInDBQueueThread.Priority = workerThreadPriority;
                    if (indexQueueThread != null)
                        indexQueueThread.Priority = workerThreadPriority;
                }
            }
        }

        #endregion

        #region TrackerFileRunner implementation
        
        /// <summary>An details of all oustanding tasks for display to the user </summary>
        public string DetailOfOutStandingTasks
        {
            get
            {
                // Each read opens a fresh unit of work. It is passed by reference, so the finally
                // block disposes whatever unit the call left in `uow`.
                string result = null;
                IUnitOfWork uow = null;
                try
                {
                    uow = repository.GetNewUnitOfWork();
                    result = bus.DetailOfFileImportRecordsStillNeedingSomeProcessing(ref uow);
                }
                finally
                {
                    if (uow != null)
                    {
                        uow.Dispose();
                        uow = null;
                    }
                }

                return result;
            }
        }

        /// <summary>A count of all oustanding tasks for display to the user </summary>
        public int NumberOfOutStandingTasks
        {
            // The value is computed inside the try. The finally block disposes the unit of work
            // after that and before the caller receives the count.
            get
            {
                IUnitOfWork uow = null;
                try
                {
                    uow = repository.GetNewUnitOfWork();
                    return bus.FileImportRecordsStillNeedingSomeProcessing(ref uow);
                }
                finally
                {
                    if (uow != null)
                    {
                        uow.Dispose();
                        uow = null;
                    }
                }
            }
        }


        /// <summary>Call this before any before going to tray or changing into a fast background mode.  Will set the single trackedFileRunner process.
        /// back to a lower resource usage</summary>
        public void SetToTrayModeCapture()
        {
            // Takes the parallelism limit from the tray setting in `parallelForEachSettings`.
            this.MaxParallelThreadsPerTask = parallelForEachSettings.MaxDegreesOfParallismWhenInTray;
        }

        /// <summary>Call this BEFORE coming back up from the tray. Will set the single trackedFileRunner process back to its default  </summary>
        public void SetToUIModeCapture()
        {
            // Restores the default parallelism limit from `parallelForEachSettings`.
            this.MaxParallelThreadsPerTask = parallelForEachSettings.MaxDegreesOfParallism;
        }

        #endregion

        #region User Tasks / Maintenance

        /// <summary>Resets the failure tracking so that failed files are tried again,
        /// refreshes the progress totals and processes the queue.
        /// </summary>
        public void ResetCheckForFailures()
        {
            // The order matters. The stored failure state is reset first, so the totals read back
            // from the database reflect the reset before the queue is processed again.
            bus.ResetCheckForFailures();
            this.StatusManager.ResetCheckForFailures();
            this.StatusManager.UpdateProgressTotalsFromDB();
            ProcessQueue();
        }

        #endregion
    }
}
