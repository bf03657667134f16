/*
 * Runs the background loops that clear out file imports marked for deletion and that drain the
 * backup queue, and starts the backup and file-link threads through CallProcess. Each loop pass
 * opens a fresh unit of work, pulls a batch and records one outcome per import in a concurrent
 * dictionary keyed by import Oid. It then wraps that dictionary in a
 * MultiThreadObjectChangesTransfer, adds it to fileImportChanges and calls
 * CallProcessDBChangesAsync. A LoopStatusEnum field and a wait handle per loop make the next pass
 * block until that hand-off is released, and make the loop sleep after two empty passes in a row.
 * abortAllThreads ends either loop, and pauseThread holds each item on ewh.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.LoggingCore;
using Lanteno.Utils.ProgramDetectors;
using Lanteno.Utils.SimpleFiles;
using Lanteno.Utils.TaskControl;
using Unity;

// ReSharper disable EmptyGeneralCatchClause
namespace Lanteno.Rummage.Business
{
    public partial class BusinessIndexAndCapture : IIndexAndCapture, IDisposable
    {
        #region Backup Deleted Files
        /// <summary>
        /// Runs until abortAllThreads is set, and each pass handles one batch from
        /// FilesNeedingDeleting. A pass that leaves results sets DBOperationPending, so the next
        /// pass blocks on ewhDelete. An empty pass moves Running to RepeatOnceMore, and a second
        /// empty pass moves it to Exit. For example, two idle passes in a row lead to a wait on
        /// deletingFileThreadwh of up to c_longWaitTimeoutMilliseconds before the loop tries again.
        /// </summary>
        public void ProcessDeletingFileQueue()
        {
            // Declared outside the loop so the finally block can dispose whichever unit of work
            // the pass opened; it is nulled there so a pass that fails before opening one does not
            // dispose the old one again.
            IUnitOfWork uow = null;
            while (!abortAllThreads)
            {

                try
                {
                    if (deleteLoopStatus == LoopStatusEnum.Exit)
                    {
                        StatusManager.RefreshStatus(false);
                        // Waits for a signal or the long timeout, whichever comes first; the abort
                        // check right after lets a shutdown that wakes this handle end the loop
                        // without starting another pass.
                        deletingFileThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);
                        if (abortAllThreads) break;
                        // Clearing the signal makes a later Exit state wait afresh instead of
                        // falling straight through.
                        deletingFileThreadwh.Reset();
                        deleteLoopStatus = LoopStatusEnum.Running;
                    }
                    else
                        if (deleteLoopStatus == LoopStatusEnum.DBOperationPending)
                        {
                            // Blocks with no timeout until ewhDelete is set again; it was reset
                            // just before this loop's last batch was queued.
                            ewhDelete.WaitOne();
                            if (abortAllThreads) break;
                            deleteLoopStatus = LoopStatusEnum.Running;
                        }

                    // When this check returns true, the rest of the pass is skipped and the loop
                    // starts over without opening a unit of work.
                    if (StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum.FileDeleted, ewhDelete, "ProcessDeletingFileQueue", "Skipped Deleting as still adding changes from last Delete run through to table", true))
                        continue;

                    uow = repository.GetNewUnitOfWork();

                    var fileImportList = bus.FilesNeedingDeleting(ref uow).ToList();

                    // A new dictionary each pass; ProcessDeletingFileLoop writes into this field,
                    // so it must exist before the loop over imports starts.
                    DeleteDict = new ConcurrentDictionary<int, Tuple<bool, string>>();

                    foreach (var imp in fileImportList)
                    {
                        // Pause is checked between imports, so an import that is already under way
                        // finishes first.
                        if (pauseThread)
                        {
                            ewh.WaitOne();
                        }

                        ProcessDeletingFileLoop(imp, uow, bus);
                    }

                    try
                    {
                        // One commit saves the link and tag deletions for the whole batch. The
                        // files-to-delete count then drops by every recorded import, failed ones
                        // (false entries) included.
                        uow.CommitChanges();
                        if (StatusManager != null) StatusManager.DecrementFilesToDelete(DeleteDict.Count);
                    }
                    catch (Exception ex1)
                    {
                        LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDeletingFileQuue1", "Process Deleting File Queue Error: " + ex1.ToString());
                        // Nulling the results after a failed commit sends the pass down the empty
                        // branch, so nothing is queued and the status moves toward Exit.
                        DeleteDict = null;
                    }

                    if (DeleteDict != null && DeleteDict.Count > 0)
                    {
                        try
                        {
                            // Set before queuing so the next pass waits on ewhDelete instead of
                            // fetching a new batch.
                            deleteLoopStatus = LoopStatusEnum.DBOperationPending;

                            MultiThreadObjectChangesTransfer obj =
                                new MultiThreadObjectChangesTransfer(FileImportDBOperationEnum.FileDeleted,
                                                                     DeleteDict, (int)FileImportDBOperationEnum.FileDeleted);
                            // The transfer object now holds the dictionary, so clearing the field
                            // lets the next pass build its own instead of adding to the queued
                            // one.
                            DeleteDict = null;

                            // Resetting before the transfer is queued keeps any signal given after
                            // the queue picks it up; resetting afterwards could erase that signal.
                            ewhDelete.Reset();
                            fileImportChanges.Enqueue(obj);
                            CallProcessDBChangesAsync();

                            if (LantenoLoggingCore.SendToDebugView)
                            {
                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDeletingFileQuue",
                                                   "End Delete File Loop");
                            }

                        }
                        catch (Exception exe)
                        {
                            // If queuing fails, the status goes back to Running so the next pass
                            // starts at once instead of waiting on ewhDelete.
                            deleteLoopStatus = LoopStatusEnum.Running;
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDeletingFileQuue",
                                               "Enqueue " + exe.ToString());
                        }
                    }
                    else
                    {
                        // Example: a pass that finds nothing while Running sets RepeatOnceMore;
                        // the next empty pass sets Exit, and the pass after that sleeps on
                        // deletingFileThreadwh.
                        if (deleteLoopStatus == LoopStatusEnum.RepeatOnceMore)
                        {
                            deleteLoopStatus = LoopStatusEnum.Exit;
                        }
                        else
                        {
                            deleteLoopStatus = LoopStatusEnum.RepeatOnceMore; //dictionary==null or count ==0
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other error, including one thrown out of ProcessDeletingFileLoop, ends
                    // the pass without a commit; the status is left unchanged, so a Running loop
                    // tries again straight away.
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDeletingFIleQuue", "Process Deleting File Queue Error: " + ex.ToString());
                }
                finally
                {
                    // Runs whether or not the pass committed, so each pass's unit of work is
                    // released before the next one is opened.
                    if (uow != null)
                    {
                        uow.Dispose();
                        uow = null;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the link record, tag associations, NTFS link and index entry for one import,
        /// then records the result in DeleteDict: true if the import can be removed, false if a
        /// file or database delete failed and it should be kept.
        /// </summary>
        private void ProcessDeletingFileLoop(IFileImport imp, IUnitOfWork uow, IBusinessUnitFactory bu)
        {
            IdleTimeFinder.SleepProcessIfUsingToMuchCPUAndUserUsingComputer();

            if (LantenoLoggingCore.SendToDebugView)
            {
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDeletingFileLoop", "Start Deleting File: " + imp.Oid + "-" + imp.FullFileNameForImport);
            }
            string reason = null;

            try
            {
                // Starts as true but only matters inside the link branch; imports without a link
                // go straight to removing the file and the index entry.
                bool nothingChanged = true;
                if (imp.IFileLink != null) // its a change for existing file/file has not been deleted
                {
                    // The link is reloaded through the caller's unit of work, so its deletion is
                    // saved by the caller's single commit.
                    IFileLink fileObj = uow.GetObjectByKey<IFileLink>(imp.IFileLink.Oid);

                    // The link and its tags are removed only when the stored hash still equals
                    // PreviousHashOfFile. For example, stored A with previous A deletes the link,
                    // while stored B with previous A keeps it; in both cases the old link file and
                    // index entry below are still removed.
                    nothingChanged = fileObj.FileHash == imp.PreviousHashOfFile;
                    if (nothingChanged)
                    {
                        // file has not been deleted and nothing has changed
                        //delete any file tag associations
                        try
                        {
                            // The link Oid is bound to @file as a parameter, so every tag row
                            // pointing at this link is removed in one statement.
                            string sql = "DELETE FROM FileTagAssociation where FileToBeAssociatedWith = @file";
                            string[] parms = new string[1];
                            object[] parmObj = new object[1];
                            parms[0] = "@file"; parmObj[0] = imp.IFileLink.Oid;
                            uow.ExecuteNonQuery(sql, parms, parmObj);

                            fileObj.FileFullPathAndNameInUCase = Guid.NewGuid().ToString(); //used to make sure you can save same file with a different Oid
                            fileObj.Delete();
                        }
                        catch (Exception)
                        {
                            // A database failure here keeps this import, as a failed file delete
                            // does below, so it is tried again; the other imports' removals stay.
                            DeleteDict.TryAdd(imp.Oid, new Tuple<bool, string>(false, null));
                            // Returning here skips removing the link file and the index entry, so
                            // they stay for the retry.
                            return;
                        }
                    }
                }
                // A link file that is already missing is treated as gone, and the import still
                // counts as a success.
                if (imp.PreviousNTFSLinkFullNameAndPath != null && File.Exists(imp.PreviousNTFSLinkFullNameAndPath))
                {
                    File.Delete(imp.PreviousNTFSLinkFullNameAndPath);
                }

                // Removes the index entry keyed by the previous hash. Exceptions other than the
                // two caught below escape to ProcessDeletingFileQueue and end the whole pass
                // without a commit.
                fileIndexer.RemoveFileFromIndex(imp.PreviousHashOfFile);
            }
            catch (IOException)
            {
                //exception with delete of file so dont delete import
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDeletingFileLoop", "Deleting IOException Error: " + imp.Oid + "-" + imp.FullFileNameForImport);
                // False marks the import to be kept. TryAdd keeps the first result if the same Oid
                // is added twice.
                DeleteDict.TryAdd(imp.Oid, new Tuple<bool, string>(false, null));
                return;
            }
            catch (UnauthorizedAccessException)
            {
                //exception with delete of file so dont delete import
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDeletingFileLoop", "Deleting Unauthorized Access Exception Error: " + imp.Oid + "-" + imp.FullFileNameForImport);
                DeleteDict.TryAdd(imp.Oid, new Tuple<bool, string>(false, null));
                return;
            }

            // Reason stays null on every path here, so success entries carry no message.
            DeleteDict.TryAdd(imp.Oid, new Tuple<bool, string>(true, reason));

            if (LantenoLoggingCore.SendToDebugView)
            {
                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessDeletingFileLoop", "End Deleting File " + imp.Oid + "-" + imp.FullFileNameForImport);
            }
        }

        #endregion

        #region Backup File Section
        /// <summary>
        /// This gets the next file to backup from the database and starts a thread to process any changed files
        /// </summary>
        public void CallProcessBackupFileQueueAsync()
        {
            // The thread field is passed by ref so CallProcess can store the thread it starts; the
            // name and wait handle go with it.
            CallProcess(ref backupFileQueueThread, () => ProcessBackupFileQueue(),
                        "RummageBackupThread", backupFileThreadwh);
        }

        /// <summary>
        /// Follows the same status cycle as the deletion loop, using backupFileThreadwh, ewhBackup
        /// and backupFileDict. It differs in that it ensures the backup folder exists, measures
        /// free space once, and commits the grab of imports before working on them.
        /// </summary>
        public void ProcessBackupFileQueue()
        {
            IUnitOfWork uow = null;
            while (!abortAllThreads)
            {
                try
                {
                    if (backupLoopStatus == LoopStatusEnum.Exit)
                    {
                        StatusManager.RefreshStatus(false);
                        backupFileThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);
                        if (abortAllThreads) break;
                        backupFileThreadwh.Reset();
                        backupLoopStatus = LoopStatusEnum.Running;
                    }
                    else
                        if (backupLoopStatus == LoopStatusEnum.DBOperationPending)
                        {
                            ewhBackup.WaitOne();
                            if (abortAllThreads) break;
                            backupLoopStatus = LoopStatusEnum.Running;
                        }

                    if (StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum.FileBackedUp, ewhBackup, "ProcessBackupFileQueue", "Skipped starting Backup as still adding changes from last run through to table", true))
                        continue;

                    uow = repository.GetNewUnitOfWork();

                    // Checked on every pass, so a backup folder removed while the loop runs is
                    // recreated; CreateDirectory also builds any missing parent folders.
                    if (!Directory.Exists(settings.LocationOfBackups.ToString()))
                    {
                        Directory.CreateDirectory(settings.LocationOfBackups.ToString());
                    }
                    var root = settings.LocationOfFileRepository.Root.FullName;

                    // A negative value marks the space as not yet measured, so the free space of
                    // the drive holding the repository root is read once and kept across passes.
                    if (initialSpaceOnHardDisk < 0)
                    {
                        DriveInfo drive = new DriveInfo(root);
                        initialSpaceOnHardDisk = drive.AvailableFreeSpace;
                    }

                    var imports = (bus.FilesNeedingBackingUp(ref uow)).ToList();

                    try
                    {
                        uow.CommitChanges(); //just commit the grab so all backups are no longer to be processed again, onto multi thread processing now

                        backupFileDict = new ConcurrentDictionary<int, Tuple<bool, String>>();

                        // Zero runs the batch in order on this thread; any other value caps
                        // Parallel.ForEach at that many workers, which is why results go into a
                        // concurrent dictionary.
                        if (MaxParallelThreadsPerTask == 0)
                        {
                            foreach (var imp in imports)
                            {
                                if (pauseThread)
                                {
                                    ewh.WaitOne();
                                }
                                ProcessBackupFileLoop(settings, root, imp);
                            }
                        }
                        else
                        {

                            //create a parallel task to open all files
                            Parallel.ForEach(imports, new ParallelOptions { MaxDegreeOfParallelism = MaxParallelThreadsPerTask },
                                             (imp, LoopState) =>
                                                 {
                                                     // Each worker checks the pause before taking its
                                                     // import, so up to MaxParallelThreadsPerTask workers
                                                     // can be waiting on ewh at once.
                                                     if (pauseThread)
                                                     {
                                                         ewh.WaitOne();
                                                     }
                                                     ProcessBackupFileLoop(settings, root, imp);
                                                 });
                        }

                        if (backupFileDict != null && backupFileDict.Count > 0)
                        {
                            try
                            {
                                backupLoopStatus = LoopStatusEnum.DBOperationPending;

                                // Same hand-off as the deletion loop: the status is set first, the
                                // handle is reset before queuing, and the field is cleared so the
                                // next pass starts a new dictionary.
                                MultiThreadObjectChangesTransfer changesTransfer = new MultiThreadObjectChangesTransfer(FileImportDBOperationEnum.FileBackedUp, backupFileDict, (int)FileImportDBOperationEnum.FileBackedUp);
                                ewhBackup.Reset();
                                fileImportChanges.Enqueue(changesTransfer);
                                backupFileDict = null;
                                CallProcessDBChangesAsync();

                                if (LantenoLoggingCore.SendToDebugView)
                                {
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBackupFileQueue", "Backup Thread going to sleep");
                                }
                            }
                            catch (Exception exe)
                            {
                                backupLoopStatus = LoopStatusEnum.Running;
                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBackupFileQueue", "Enqueue " + exe.ToString());
                            }
                        }
                        else
                        {
                            if (backupLoopStatus == LoopStatusEnum.RepeatOnceMore)
                            {
                                backupLoopStatus = LoopStatusEnum.Exit;
                            }
                            else
                            {
                                backupLoopStatus = LoopStatusEnum.RepeatOnceMore; //dictionary==null or count ==0
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from the batch, including the AggregateException that
                        // Parallel.ForEach raises for worker failures, are logged and the unit of
                        // work is rolled back; the status is left as it was.
                        LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBackupFIleQueue", "Rolling Back Transaction " + ex);
                        uow.RollbackTransaction();
                        uow.Dispose();
                    }
                    uow.Dispose();
                }
                catch (Exception ex)
                {
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBackupFIleQuue", "ProcessBackup File Queue Error: " + ex.ToString());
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

        private void ProcessBackupFileLoop(IRummageSettings settings, string root, IFileImport imp)
        {
            throw new Exception("SHouldnt be in this code as old code");

        }

        /// <summary>
        /// Copies a file to a new path named by a GUID plus the source extension, under Backups in
        /// the repository location, and returns the target. Because the name is a fresh GUID, the
        /// target normally does not exist, and the first branch copies without overwriting.
        /// Otherwise the existing copy is kept only when both its size and its hash match; in every
        /// other case it is overwritten. If the source is missing, nothing is copied and the
        /// returned FileInfo points to a path that does not exist.
        /// </summary>
        private static FileInfo BackupSingleFile(IRummageSettings settings, FileInfo fi, string hashOfFileToBackup)
        {
            var newFi = new FileInfo(Path.Combine(settings.LocationOfFileRepository.ToString(), "Backups",
                                                  Guid.NewGuid() + fi.Extension));

            if (fi.Exists)
            {
                if (!newFi.Exists)
                {
                    fi.CopyTo(newFi.FullName, false); //copy original over with new guid name
                }
                else
                {
                    if (newFi.Length == fi.Length)
                    {
                        // The hash is computed only when the lengths already match, so a size
                        // mismatch never needs the whole file read.
                        var newHashOfFileToBackup = Hashing.Hash(newFi.FullName);
                        if (newHashOfFileToBackup != hashOfFileToBackup)
                        {
                            //different files with same size, odd but can occur so copy over any way
                            fi.CopyTo(newFi.FullName, true);
                        }
                        //in cases where newFi is already has the tp backup then just use that
                    }
                    else
                    {
                        fi.CopyTo(newFi.FullName, true); //Ovewrite existing with what is there
                    }
                }
            }
            return newFi;
        }
        #endregion

        #region Add to FileLindTable Section

        /// <summary>
        /// Starts ProcessAddOrUpdateFileToFileLinkTableQueue through CallProcess, as the backup
        /// loop is started, with its own thread field, thread name and
        /// addFileToFileLinkTableThreadwh.
        /// </summary>
        public void CallProcessAddFileToFileLinkTableQueueAsync()
        {
            CallProcess(ref addFileToFileLinkTableQueueThread, () => ProcessAddOrUpdateFileToFileLinkTableQueue(),
                        "RummageAddFileToFileLinkTableThread", addFileToFileLinkTableThreadwh);
        }
        #endregion
    }
}
