/*
 * Runs background worker loops that fill in database records for imported files: one creates the
 * file-extension and folder-location tags that imported files need, and another hashes the files
 * waiting to be hashed. Each loop is driven by its own LoopStatusEnum field. Exit waits on a wake
 * handle, Running does a pass, and a pass that produced work queues a
 * MultiThreadObjectChangesTransfer on fileImportChanges, calls CallProcessDBChangesAsync and moves
 * to DBOperationPending. That state then blocks on the loop's ewh handle until it is set.
 * AbortProcessing sets abortAllThreads and sets every handle so blocked loops wake and break out.
 * Each pass opens its own unit of work and disposes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanteno.Rummage.Interfaces.Business;
using System.Threading;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Data;
using System.Collections;
using Lanteno.Rummage.Interfaces.Other;
using System.Reflection;
using System.Diagnostics;
using Lanteno.Utils.Enums;
using Lanteno.Rummage.Interfaces.Enums;
using System.Collections.Concurrent;
using Lanteno.Utils.TaskControl;
using Lanteno.Utils.SimpleFiles;
using Lanteno.Utils.LoggingCore;
using Microsoft.Win32;
using System.Timers;

namespace Lanteno.Rummage.Business
{
    public partial class BusinessIndexAndCapture : IIndexAndCapture, IDisposable
    {

        #region "Create Required Folder Tags - Thread"

        /// <summary>
        /// Worker loop for tags. Each pass reads the imports that still need related tags. It adds
        /// any missing file-extension tags, then adds a location tag for each folder name in their
        /// paths that has none yet. Both steps commit on one unit of work, and a committed
        /// non-empty batch is passed to the DB-changes queue.
        /// </summary>
        [LantenoMethodLogger(LogTypeEnum.None)]
        void ProcessCreateAnyMissingSharedTagsInDB()
        {
            // Declared outside the loop so the finally block can dispose whatever the current pass
            // opened. It is set back to null there, so a pass that skips ahead before opening a
            // unit of work does not dispose the old one again.
            IUnitOfWork uow = null;
            while (!abortAllThreads)
            {
                try
                {
                    if (sharedTagsLoopStatus == LoopStatusEnum.Exit)
                    {
                        this.StatusManager.RefreshStatus(false);

                        // Returns when the handle is set or when c_longWaitTimeoutMilliseconds
                        // runs out, so an idle loop still runs a pass at least once per timeout.
                        // The Reset that follows makes the next Exit wait block again.
                        createAnyMissingTagsInDBThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);
                        // AbortProcessing sets this wake handle, so without this check an abort
                        // would still run one more full pass.
                        if (abortAllThreads)
                            break;
                        createAnyMissingTagsInDBThreadwh.Reset();
                        sharedTagsLoopStatus = LoopStatusEnum.Running;
                    }
                    else if (sharedTagsLoopStatus == LoopStatusEnum.DBOperationPending)
                    {
                        // Waits with no timeout. Only a set on ewhCreateSharedTags, which
                        // AbortProcessing also does, lets the loop continue after a batch was
                        // handed on.
                        ewhCreateSharedTags.WaitOne();
                        if (abortAllThreads)
                            break;
                        sharedTagsLoopStatus = LoopStatusEnum.Running;
                    }

                    // When this returns true, the rest of the pass is skipped and the loop goes
                    // back to its status checks. No unit of work has been opened yet, so the
                    // finally block has nothing to dispose.
                    if (StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum.CreatedRequiredSupportingRecords,
                        ewhCreateSharedTags, "ProcessCreateAnyMissingSharedTagsInDB", "Started Creating Supporting records for file import", true))
                        continue;

                    uow = repository.GetNewUnitOfWork();

                    bool tagsNotCommitted = false;
                    DateTime checkThisDate = default(DateTime);
                    // checkThisDate is filled through the ref argument. It is used only to stamp
                    // the change handed on at the end of the pass. A null result skips both tag
                    // steps and counts as an empty pass.
                    IQueryable<IFileImport> filesHashed = bus.FilesNeedingRelatedTagsCreating(ref uow, ref checkThisDate);
                    if (filesHashed != null)
                    {
                        ITypeTag tagTypeFileExt = bus.GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.FileExtension);
                        IQueryable<string> allFileExtTags = repository.GetIQuerableListOfRecordsFilteredByType<IBaseTag>(uow, tagTypeFileExt).Select(x => ((ISimpleTag)x).HashOfTagData);
                        // Extensions are upper-cased before Distinct, so ".pdf" and ".PDF" lead to
                        // a single AddFileExtTagsIfMissing call for ".PDF".
                        List<String> distinctFileExtension = filesHashed.Select(x => x.FileExtensionForImport.ToUpper()).Distinct().ToList();

                        try
                        {
                            foreach (string fileExt in distinctFileExtension)
                            {
                                string fileName = null;
                                // search for a .pdf file of the same extension which can be used as the icon
                                if (fileExt.ToUpper() == ".PDF")
                                {
                                    // Only the PDF extension gets a sample file name: the first
                                    // PDF import that has a full name. Every other extension
                                    // passes null.
                                    fileName = filesHashed.Where(x => x.FileExtensionForImport.ToUpper() == ".PDF" && x.FullFileNameForImport != null)
                                        .Select(y => y.FullFileNameForImport).FirstOrDefault();
                                }

                                bus.AddFileExtTagsIfMissing(ref uow, fileExt, fileName);
                            }
                            // A failed commit is logged and rolled back without rethrowing. Folder
                            // tags are still attempted on the same uow afterwards, but the batch is
                            // not handed on, so the next pass tries again.
                            try
                            {
                                uow.CommitChanges();
                            }
                            catch (Exception ex)
                            {
                                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessCreateAnyMissingSharedTagsInDB", "Rolling Back Transaction ");
                                uow.RollbackTransaction();
                                tagsNotCommitted = true;
                            }

                        }
                        catch (Exception ex)
                        {
                            // An exception thrown before the commit is only logged here. It does
                            // not set tagsNotCommitted, and the folder step below still runs on
                            // the same unit of work.
                            LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessCreateAnyMissingCSharedTagsInDB", ex.ToString());
                        }


                        // The parent master tag and the FileLocation tag type are fetched, or
                        // created if missing, on the same unit of work, so new folder tags can
                        // point at them before the commit.
                        IBaseTag tagFolderSpecialTagsParent = bus.GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.FilesLocationsSpecialTags);
                        ITypeTag tagTypeFileLocation = bus.GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.FileLocation);
                        IQueryable<string> allFileLocationTags = repository.GetIQuerableListOfRecordsFilteredByType<IBaseTag>(uow, tagTypeFileLocation).Select(x => ((ISimpleTag)x).HashOfTagData.ToUpper());
                        // Paths are upper-cased and made distinct, so the same folder reached
                        // through differently cased paths is walked once.
                        IQueryable<string> folderPaths = filesHashed.Select(x => x.FilePathForImport.ToUpper()).Distinct();
                        // Holds the folder names created during this pass. Tags are keyed by a
                        // single name, not a full path, so "DOCS" in "C:\DOCS" and in
                        // "D:\DOCS\OLD" is created only once.
                        List<String> processedDirectoryPaths = new List<string>();

                        // also add the file locations if they are missing
                        IAssociatedImage folderIcon = null;
                        // The first image is fetched at most once per pass, from the first segment
                        // of a path (for example "C:\"). defualtFileIcon is fetched once, from the
                        // first deeper segment that needs a tag. Every later tag reuses them.
                        IAssociatedImage defualtFileIcon = null;
                        bool bFirstTime = true;
                        try
                        {
                            foreach (string path in folderPaths)
                            {
                                bFirstTime = true;
                                // split each path and loop through each building the final if the final is not in the file location tag list then add it
                                string[] directoryNames = path.Split(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
                                string fullFilePath = "";
                                foreach (string level in directoryNames)
                                {
                                    // fullFilePath grows one segment at a time, for example "C:\"
                                    // then "C:\DOCS" then "C:\DOCS\A". The icon is read from this
                                    // partial path.
                                    fullFilePath = bFirstTime ? level + System.IO.Path.DirectorySeparatorChar : System.IO.Path.Combine(fullFilePath, level);
                                    // A segment gets a tag only when it is not blank, does not
                                    // already match a location tag, and was not created earlier in
                                    // this pass.
                                    if (!String.IsNullOrWhiteSpace(level) && !allFileLocationTags.Contains(level) && !processedDirectoryPaths.Contains(level))
                                    {
                                        ITagText TagDirectory = repository.CreateRecord<ITagText>(uow);

                                        TagDirectory.ITypeOfTag = tagTypeFileLocation;
                                        // Location tags are kept out of text-content searches and
                                        // are hung under the FilesLocationsSpecialTags master tag
                                        // fetched above.
                                        TagDirectory.IncludeTagInTxtContentSearches = false;
                                        TagDirectory.IParentTag = tagFolderSpecialTagsParent;
                                        TagDirectory.TagData = level;
                                        TagDirectory.Description = "";
                                        TagDirectory.IsPrimaryTag = false;
                                        TagDirectory.RummageHardCodedMasterTagType = RummageHardCodedMasterTags.FilesLocationsSpecialTags;
                                        if (bFirstTime)
                                        {
                                            if (folderIcon == null)
                                            {
                                                // The icon is read for the partial path built so
                                                // far, for example "C:\" for the first segment. If
                                                // no icon comes back, folderIcon stays null, so the
                                                // next path's first new segment tries again.
                                                Byte[] icon = fileTypeService.GetDefaultIconForExtensionUsingActualFile(fullFilePath);
                                                if (icon != null)
                                                    folderIcon = bus.GetAssociatedImageAddIfMissing(ref uow, icon, "");
                                            }
                                            TagDirectory.ITagImage = folderIcon;

                                        }
                                        else
                                        {
                                            if (defualtFileIcon == null)
                                            {
                                                // For deeper segments the icon comes from a folder
                                                // path such as "C:\DOCS", and the result is shared
                                                // by all non-root tags created later in this pass.
                                                Byte[] icon = fileTypeService.GetDefaultIconForExtensionUsingActualFile(fullFilePath);
                                                if (icon != null)
                                                    defualtFileIcon = bus.GetAssociatedImageAddIfMissing(ref uow, icon, "");
                                            }
                                            TagDirectory.ITagImage = defualtFileIcon;
                                        }

                                        // Recorded before Save so that a later path with the same
                                        // folder name in this pass does not create it twice.
                                        processedDirectoryPaths.Add(level);
                                        TagDirectory.Save();
                                    }
                                    // Cleared after the first segment whether or not a tag was
                                    // made, so only the drive or root segment is handled as the
                                    // first level.
                                    if (bFirstTime)
                                        bFirstTime = false;
                                }
                            }
                            try
                            {
                                // A second commit for the folder tags. A failure here also marks
                                // the batch as not committed, so it is not handed on and the next
                                // pass retries it.
                                uow.CommitChanges();
                            }
                            catch (Exception ex)
                            {
                                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessCreateAnyMissingSharedTagsInDB", "Rolling Back Transaction ");
                                uow.RollbackTransaction();
                                tagsNotCommitted = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the folder step are logged here without changing
                            // tagsNotCommitted.
                            LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessCreateAnyMissingSharedTagsInDB", "Process Create Any Missing Shared Folder Tags Error:" + ex.ToString());
                        }
                    }

                    // Any non-empty batch whose tags were committed hands a
                    // CreatedRequiredSupportingRecords change, stamped with checkThisDate, to the
                    // DB-changes queue. The status becomes
                    // DBOperationPending, so the next pass blocks on ewhCreateSharedTags until
                    // that change is applied.
                    if (filesHashed != null && filesHashed.Count() > 0 && !tagsNotCommitted)
                    {
                        // start up now process all the changes now if you can
                        try
                        {
                            // flag this as processing with a pending DB operation so we dont start this thread again till the DB operation is done
                            sharedTagsLoopStatus = LoopStatusEnum.DBOperationPending;
                            // The change carries the operation kind twice, once as the enum and
                            // once as an int, with checkThisDate as its data.
                            MultiThreadObjectChangesTransfer mtotChanges = new MultiThreadObjectChangesTransfer(FileImportDBOperationEnum.CreatedRequiredSupportingRecords, checkThisDate, (int)FileImportDBOperationEnum.CreatedRequiredSupportingRecords);
                            // The handle is reset before the change is queued, so any set that
                            // follows the enqueue is not wiped out. The next pass then waits on it
                            // in the DBOperationPending branch.
                            ewhCreateSharedTags.Reset();
                            fileImportChanges.Enqueue(mtotChanges);
                            // Starts or wakes the DB-changes work right away, so the queued change
                            // is applied without waiting for that loop's timeout.
                            CallProcessDBChangesAsync();

                            if (LantenoLoggingCore.SendToDebugView)
                            {
                                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessCreateAnyMissingSharedTagsInDB", "Oustanding Tasks: " + this.NumberOfOutStandingTasks.ToString());
                                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessCreateAnyMissingSharedTagsInDB", "Ended Creating supporting records");
                            }
                        }
                        catch (Exception ex)
                        {
                            // reset that we not processing and will start up again on the next loop

                            sharedTagsLoopStatus = LoopStatusEnum.Running;
                            // Falling back to Running means the next pass starts at once and
                            // rebuilds the batch from the database.
                            LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessCreateAnyMissingSharedTagsInDB", "Enqueue " + ex.ToString());
                        }
                    }
                    else
                    {
                        // Two empty passes in a row are needed before the loop idles. For example,
                        // after Running, the first empty pass sets RepeatOnceMore, which skips
                        // both waits and runs again at once. A second empty pass sets Exit, and
                        // the loop then sleeps on its wake handle.
                        if (sharedTagsLoopStatus == LoopStatusEnum.RepeatOnceMore)
                        {
                            // process all changes
                            sharedTagsLoopStatus = LoopStatusEnum.Exit;
                        }
                        else
                        {
                            // if we have processed all changes then process all changes again  just to make sure
                            sharedTagsLoopStatus = LoopStatusEnum.RepeatOnceMore;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure in a pass is logged and the status is left as it was, so a
                    // Running loop simply tries again on the next pass.
                    LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessCreateAnyMissingCSharedTagsInDB", "Process Create Any Missing Shared Tags Error:" + ex.ToString());
                }
                finally
                {
                    // Runs after every pass, including passes that skipped ahead through continue,
                    // so no unit of work outlives its pass.
                    if (uow != null)
                    {
                        uow.Dispose();
                        uow = null;
                    }
                }
            }
        }


        #endregion

        #region "Process Thread Control"


        /// <summary>
        /// Returns true as soon as any worker thread is found alive. Later threads are not checked
        /// once one is alive, and threads never created (null) count as inactive. An exception is
        /// logged and the result found so far is returned.
        /// </summary>
        [LantenoMethodLogger(LogTypeEnum.None)]
        public bool AreProcessingThreadsActive()
        {
            bool bIsActive = false;
            try
            {
                if (!bIsActive && hashingFileQueueThread != null)
                {
                    bIsActive = hashingFileQueueThread.IsAlive;
                }
                if (!bIsActive && backupFileQueueThread != null)
                {
                    bIsActive = backupFileQueueThread.IsAlive;
                }
                if (!bIsActive && DeletingFileQueueThread != null)
                {
                    bIsActive = DeletingFileQueueThread.IsAlive;
                }
                if (!bIsActive && addFileToFileLinkTableQueueThread != null)
                {
                    bIsActive = addFileToFileLinkTableQueueThread.IsAlive;
                }
                if (!bIsActive && basicTaggingQueueThread != null)
                {
                    bIsActive = basicTaggingQueueThread.IsAlive;
                }
                if (!bIsActive && carryOutDbChangesThread != null)
                {
                    bIsActive = carryOutDbChangesThread.IsAlive;
                }
                if (!bIsActive && cleanQueueQueueThread != null)
                {
                    bIsActive = cleanQueueQueueThread.IsAlive;
                }
                if (!bIsActive && createAnyMissingTagsInDBQueueThread != null)
                {
                    bIsActive = createAnyMissingTagsInDBQueueThread.IsAlive;
                }
                if (!bIsActive && indexQueueThread != null)
                {
                    bIsActive = indexQueueThread.IsAlive;
                }

            }
            catch (Exception exInBox)
            {
                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "AreProcessingThreadsActive", "Error: " + exInBox.ToString());
            }
            return bIsActive;
        }

        /// <summary>
        /// The flag is set before any handle, so each loop woken by these calls already sees it and
        /// breaks out. Both kinds of handle are set: the thread wake handles that Exit waits on,
        /// and the ewh handles that DBOperationPending waits on.
        /// </summary>
        public void AbortProcessing()
        {
            try
            {
                this.abortAllThreads = true;
                this.carryOutDbChangesThreadwh.Set();
                this.deletingFileThreadwh.Set();
                this.hashingFileThreadwh.Set();
                this.backupFileThreadwh.Set();
                this.addFileToFileLinkTableThreadwh.Set();
                this.basicTaggingThreadwh.Set();
                this.cleanQueueThreadwh.Set();
                this.createAnyMissingTagsInDBThreadwh.Set();
                this.indexThreadwh.Set();
                this.ewhlink.Set();
                this.ewhBackup.Set();
                this.ewhBasicTagging.Set();
                this.ewhCleanup.Set();
                this.ewhCreateSharedTags.Set();
                this.ewhDelete.Set();
                this.ewhHash.Set();
                this.ewhIndex.Set();
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "AbortProcessing", "Abort Error: " + ex.ToString());
            }
        }

        #endregion

        #region "Hashing files for changes - Thread"


        /// <summary>
        /// Hands the hashing thread field by reference to CallProcess, with the loop method, a
        /// thread name and the wake handle that its Exit state waits on.
        /// </summary>
        [LantenoMethodLogger(LogTypeEnum.None)]
        public void CallProcessHashingFileQueueAsync()
        {
            CallProcess(ref hashingFileQueueThread, ProcessHashingFileQueue, "RummageHashingThread", hashingFileThreadwh);
        }

        /// <summary>
        /// Hashing worker loop, using the same status states as the tag loop. Each pass hashes
        /// every import that needs it and collects the results in hashDict keyed by Oid. It then
        /// hands the whole dictionary to the DB-changes queue and waits on ewhHash.
        /// </summary>
        [LantenoMethodLogger(LogTypeEnum.None)]
        public void ProcessHashingFileQueue()
        {
            IUnitOfWork uow = null;
            while (!abortAllThreads)
            {
                try
                {
                    if (hashLoopStatus == LoopStatusEnum.Exit)
                    {
                        this.StatusManager.RefreshStatus(false);

                        hashingFileThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);
                        if (abortAllThreads)
                            break;
                        hashingFileThreadwh.Reset();
                        hashLoopStatus = LoopStatusEnum.Running;
                    }
                    else if (hashLoopStatus == LoopStatusEnum.DBOperationPending)
                    {
                        ewhHash.WaitOne();
                        if (abortAllThreads)
                            break;
                        hashLoopStatus = LoopStatusEnum.Running;
                    }

                    if (StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum.FileHashed,
                        ewhHash, "ProcessHashingFileQueue", "Skipped Hashing as still adding changes from last hash run through to table", true))
                        continue;

                    uow = repository.GetNewUnitOfWork();
                    // ToList runs the query once, so the sequential and parallel loops both work
                    // over a fixed list rather than re-running a live query.
                    List<IFileImport> filesListToRun = bus.FilesNeedingHashing(ref uow).ToList();
                    // A new dictionary is made each pass. It is a ConcurrentDictionary because the
                    // parallel branch adds results from several threads at once.
                    hashDict = new ConcurrentDictionary<int, Tuple<bool, string>>();

                    // A value of 0 means hash the files one at a time on this thread. Any other
                    // value caps the number of parallel workers.
                    if (MaxParallelThreadsPerTask == 0)
                    {
                        foreach (IFileImport imp in filesListToRun)
                        {
                            // While pauseThread is true, each file waits on ewh before it is
                            // hashed, so a pause takes effect between files, not in the middle of
                            // one.
                            if (pauseThread)
                                ewh.WaitOne();
                            ProcessHashingFileLoop(imp, uow, bus);
                        }
                    }
                    else // else run in parallel
                    {

                        System.Threading.Tasks.Parallel.ForEach(filesListToRun,
                            new System.Threading.Tasks.ParallelOptions()
                            {
                                MaxDegreeOfParallelism = MaxParallelThreadsPerTask
                            },
                            (imp, LoopState) =>
                            {
                                if (pauseThread)
                                    ewh.WaitOne();
                                // All parallel workers share this pass's single unit of work and
                                // write their results into the shared hashDict.
                                ProcessHashingFileLoop(imp, uow, bus);
                            });
                    }


                    // Failed files are stored as (false, null) entries, so a pass in which every
                    // file failed still counts as having work and is handed on.
                    if (hashDict != null && hashDict.Count > 0)
                    {
                        // start up now process all the changes now if you can
                        try
                        {
                            // flag this as processing with a pending DB operation so we dont start this thread again till the DB operation is done
                            hashLoopStatus = LoopStatusEnum.DBOperationPending;
                            MultiThreadObjectChangesTransfer mtotChanges = new MultiThreadObjectChangesTransfer(FileImportDBOperationEnum.FileHashed, hashDict, (int)FileImportDBOperationEnum.FileHashed);
                            // The dictionary now belongs to the queued change. Clearing the field
                            // keeps this loop from writing into it again, since the next pass
                            // creates a new one.
                            hashDict = null;
                            ewhHash.Reset();
                            fileImportChanges.Enqueue(mtotChanges);
                            CallProcessDBChangesAsync();
                            if (LantenoLoggingCore.SendToDebugView)
                                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessHashingFileQuue", "End Hash File Loop");
                        }
                        catch (Exception ex)
                        {
                            // reset that we not processing and will start up again on the next loop
                            hashLoopStatus = LoopStatusEnum.Running;
                            // Falling back to Running means the next pass runs at once and hashes
                            // the same files again, because no results were handed on.
                            LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessHashingFileQuue", "Enqueue " + ex.ToString());
                        }
                    }
                    else
                    {
                        if (hashLoopStatus == LoopStatusEnum.RepeatOnceMore)
                        {
                            // process all changes
                            hashLoopStatus = LoopStatusEnum.Exit;
                        }
                        else
                        {
                            // if we have processed all changes then process all changes again  just to make sure
                            hashLoopStatus = LoopStatusEnum.RepeatOnceMore;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessHashingFIleQuue", "Process Hashing File Queue Error: " + ex.ToString());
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

        /// <summary>
        /// Hashes one import and records the result in hashDict under its Oid: (true, hash) when it
        /// succeeds, or (false, null) when the file is missing or hits an I/O or access error.
        /// Every path through the method also decrements the StatusManager's files-to-hash count
        /// when there is a StatusManager.
        /// </summary>
        [LantenoMethodLogger(LogTypeEnum.None)]
        void ProcessHashingFileLoop(IFileImport imp, IUnitOfWork uow, IBusinessUnitFactory bu)
        {
            IdleTimeFinder.SleepProcessIfUsingToMuchCPUAndUserUsingComputer();
            if (LantenoLoggingCore.SendToDebugView)
                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessHashingFileLoop", "Start Hashing File: " + imp.Oid + "-" + imp.FullFileNameForImport);
            // FullFileNameForImport is the upper-cased name kept for comparing; the file is read
            // through the folder, name and extension it was found under.
            string fileName = System.IO.Path.Combine(imp.FilePathForImport, imp.FileNameForImport + imp.FileExtensionForImport);
            if (System.IO.File.Exists(fileName))
            {

                string hash = null;
                try
                {
                    // Only IOException and UnauthorizedAccessException are handled here. Any other
                    // exception leaves this method and ends the whole pass in the caller's catch,
                    // with no result handed on.
                    hash = Hashing.Hash(fileName);
                }
                catch (System.IO.IOException ex)
                {
                    LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessHashingFileLoop", "Hashing IOException Error: " + imp.Oid + "-" + imp.FullFileNameForImport);
                    // just ignore this file logs should say it couldnt hash,  so we need to fix it externally and then reimport or requeue it for checking
                    hashDict.TryAdd(imp.Oid, new Tuple<bool, string>(false, null));
                    if (this.StatusManager != null)
                        this.StatusManager.DecrementFilesToHash();
                    return;
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessHashingFileLoop", "Hashing Unauthorized Access Exception Error: " + imp.Oid + "-" + imp.FullFileNameForImport);
                    // just ignore this file logs should say it couldnt hash,  so we need to fix it externally and then reimport or requeue it for checking
                    hashDict.TryAdd(imp.Oid, new Tuple<bool, string>(false, null));
                    if (this.StatusManager != null)
                        this.StatusManager.DecrementFilesToHash();
                    return;
                }

                hashDict.TryAdd(imp.Oid, new Tuple<bool, string>(true, hash));
                if (this.StatusManager != null)
                    this.StatusManager.DecrementFilesToHash();
            }
            else
            {
                // A missing file is recorded as a failure rather than skipped, so it still appears
                // in the batch handed on.
                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessHashingFileLoop", "File not found: " + imp.Oid + "-" + imp.FullFileNameForImport);
                hashDict.TryAdd(imp.Oid, new Tuple<bool, string>(false, null));
                if (this.StatusManager != null)
                    this.StatusManager.DecrementFilesToHash();
            }
            if (LantenoLoggingCore.SendToDebugView)
                LantenoLoggingCore.Log(LoggingAppComponentEnums.BusinessIndexAndCapture, "ProcessHashingFileLoop", "End Hashing File " + imp.Oid + "-" + imp.FullFileNameForImport);

        }
        #endregion

        #region "Deleting to Recycle bin - Thread"

        /// <summary>
        /// Hands the deleting thread field by reference to CallProcess, with
        /// ProcessDeletingFileQueue, a thread name and deletingFileThreadwh, the handle that
        /// AbortProcessing also sets.
        /// </summary>
        [LantenoMethodLogger(LogTypeEnum.None)]
        public void CallProcessDeletingFileQueueAsync()
        {
            CallProcess(ref DeletingFileQueueThread, ProcessDeletingFileQueue, "RummageDeletingThread", deletingFileThreadwh);
        }
        #endregion
    }
}
