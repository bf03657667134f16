/*
 * Runs a background worker loop that finds files needing a file-link record, creates or refreshes
 * those records in one unit of work per pass, commits them, and queues the resulting ids for a
 * separate DB-changes processor. A LoopStatusEnum value drives the loop. In Exit it waits on
 * addFileToFileLinkTableThreadwh, in DBOperationPending it waits on ewhlink until the queued
 * changes have been handled, and two empty passes in a row fall back to Exit. abortAllThreads ends
 * the loop, and pauseThread blocks each item on ewh. The file also starts the basic tagging worker
 * through CallProcess.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.LoggingCore;
using Lanteno.Utils.ProgramDetectors;
using Lanteno.Utils.TaskControl;

namespace Lanteno.Rummage.Business
{
    public partial class BusinessIndexAndCapture : IIndexAndCapture, IDisposable
    {
        #region Add File To FileLink table queue process
        /// <summary>
        /// Each pass moves one batch from the import records into the file-link table and never
        /// returns until abortAllThreads is set, so it is meant to run on its own thread.
        /// </summary>
        public void ProcessAddOrUpdateFileToFileLinkTableQueue()
        {

            // Declared outside the loop so the finally block can dispose whatever unit of work the
            // pass opened on every exit path, including continue and exceptions.
            IUnitOfWork wip = null;

            while (!abortAllThreads)
            {
                try
                {
                    if (addFileToFileLinkTableLoopStatus == LoopStatusEnum.Exit)
                    {
                        StatusManager.RefreshStatus(false);

                        // The timeout lets the loop wake and recheck abortAllThreads and the queue
                        // even if no one signals the handle.
                        addFileToFileLinkTableThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);

                        if (abortAllThreads)
                        {
                            break;
                        }

                        // Clears the signal so the next time the loop reaches Exit it blocks again
                        // instead of passing straight through.
                        addFileToFileLinkTableThreadwh.Reset();


                        addFileToFileLinkTableLoopStatus = LoopStatusEnum.Running;
                    }
                    else if (addFileToFileLinkTableLoopStatus == LoopStatusEnum.DBOperationPending)
                    {
                        // This wait has no timeout, so the worker stays here until the DB-changes
                        // side sets ewhlink after the enqueued batch is applied.
                        ewhlink.WaitOne();

                        if (abortAllThreads)
                        {
                            break;
                        }

                        addFileToFileLinkTableLoopStatus = LoopStatusEnum.Running;
                    }

                    // When the shared check says another file-link operation is still in progress,
                    // the pass is skipped; continue still runs the finally block, where wip is
                    // null.
                    if (StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum.FileLinkCreation, ewhlink, "ProcessAddFileToFileLinkTableQueue",
                                             "Skipped starting Add File Link as still adding File links to table", true))
                    {
                        continue;
                    }

                    wip = repository.GetNewUnitOfWork();
                    var fileList = bus.FilesNeedingFileLinkRecordAddingOrUpdating(ref wip).ToList();

                    // Keyed by the import record's Oid; Add throws on a repeated key, and the
                    // outer catch would then log and drop the whole pass.
                    var updatedFileLinks = new Dictionary<int, IFileLink>();
                    // Tracks full names given a new record in this pass, so a second import entry
                    // with the same name does not create a second link before the batch is
                    // committed.
                    var dupeFilesToSkipHash = new HashSet<string>();

                    foreach (var imp in fileList)
                    {
                        if (pauseThread)
                            ewh.WaitOne();

                        if (LantenoLoggingCore.SendToDebugView)
                        {
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "AddFileToFileLinkTableQueue",
                                "Start Add File Links to Table File: " + imp.Oid + "-" + imp.FullFileNameForImport,
                                LogLevels.Diagnostic);
                        }
                        var fileExistsInFileLink = false;
                        IFileLink existingLink = null;
                        
                        // With no linked record, an existing link is looked up by the upper-case
                        // full name; otherwise the linked record is reloaded by key into this unit
                        // of work.
                        if (imp.IFileLink == null)
                        {
                            var results = repository.GetIQuerableListOfRecords<IFileLink>(wip).Where(x => x.FileFullPathAndNameInUCase == imp.FullFileNameForImport);
                            if (results.Any())
                            {
                                // If several rows share the name, only the first is reused and
                                // refreshed.
                                existingLink = results.First();
                                fileExistsInFileLink = true;
                            }
                            else if(!dupeFilesToSkipHash.Contains(imp.FullFileNameForImport))
                            {
                                var newLink = repository.CreateRecord<IFileLink>(wip);
                                newLink.OriginalFileLocation = imp.FilePathForImport;
                                newLink.OriginalName = imp.FileNameForImport;
                                newLink.OriginalExtension = imp.FileExtensionForImport;
                                newLink.FileFullPathAndNameInUCase = imp.FullFileNameForImport;

                                newLink.FileHash = imp.HashOfFile;
                                newLink.NTFSLinkFullNameAndPath = imp.NTFSLinkFullNameAndPath;
                                newLink.FileSize = imp.FileSize;
                                newLink.FileLastModifiedDate = imp.LastModifiedDateOfFile;
                                newLink.FileCreatedDate = imp.CreatedDateOfFile;
                                updatedFileLinks.Add(imp.Oid, newLink);
                                dupeFilesToSkipHash.Add(imp.FullFileNameForImport);
                            }
                            else
                            {
                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessAddFileToFileLinkTableQueue2",
                                "Duplicate already in same batch, " + imp.FullFileNameForImport,
                                LogLevels.Diagnostic);
                            }
                        }
                        else
                        {
                            existingLink = wip.GetObjectByKey<IFileLink>(imp.IFileLink.Oid);

                            fileExistsInFileLink = true;
                        }
                        // Found links get every field overwritten from the import record, so a
                        // rename or a changed file is reflected even though the link already
                        // existed.
                        if (fileExistsInFileLink)
                        {
                            // just in case filename changed plus file modified date, link statuses on record to ensure fixed etc
                            existingLink.FileCreatedDate = imp.CreatedDateOfFile;
                            existingLink.FileLastModifiedDate = imp.LastModifiedDateOfFile;
                            existingLink.FileSize = imp.FileSize;
                            existingLink.FileHash = imp.HashOfFile;
                            existingLink.NTFSLinkFullNameAndPath = imp.NTFSLinkFullNameAndPath;
                            existingLink.FileFullPathAndNameInUCase = imp.FullFileNameForImport;
                            existingLink.OriginalFileLocation = imp.FilePathForImport;
                            existingLink.OriginalName = imp.FileNameForImport;
                            existingLink.OriginalExtension = imp.FileExtensionForImport;
                            updatedFileLinks.Add(imp.Oid, existingLink);
                        }

                    }

                    // The dictionary is never null here; only the count decides between committing
                    // and counting an empty pass.
                    if (updatedFileLinks != null && updatedFileLinks.Count > 0)
                    {
                        try
                        {

                            wip.CommitChanges();

                            try
                            {
                                // Set before enqueuing so the next iteration blocks on ewhlink
                                // rather than starting a new batch while this one is still being
                                // applied.
                                addFileToFileLinkTableLoopStatus = LoopStatusEnum.DBOperationPending;
                                
                                // Only ids cross to the other thread: import Oid maps to link Oid,
                                // read after CommitChanges so the link records carry their stored
                                // keys.
                                var changesTransfer = new MultiThreadObjectChangesTransfer(FileImportDBOperationEnum.FileLinkCreation,
                                                                     updatedFileLinks.ToDictionary(mc => mc.Key, mc => mc.Value.Oid),
                                                                      (int)FileImportDBOperationEnum.FileLinkCreation);

                                // Reset before the enqueue, so a set from the processor after it
                                // handles this batch cannot be cleared and lost.
                                ewhlink.Reset();

                                fileImportChanges.Enqueue(changesTransfer);
                                if (StatusManager != null)
                                    StatusManager.DecrementFilesToCreateFileLinks(fileList.Count);
                                CallProcessDBChangesAsync();

                                if (LantenoLoggingCore.SendToDebugView)
                                {
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "AddFileToFileLinkTableQueue",
                                        "Add File To FileLink Table End",
                                        LogLevels.Diagnostic);
                                }
                            }
                            catch (Exception ex)
                            {
                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessAddFileToFileLinkTableQueue", "Enqueue " + ex, LogLevels.Diagnostic);

                                // Runs after a successful commit, when only the hand-off to the
                                // queue failed.
                                wip.RollbackTransaction();

                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.ToString().Contains("SQLiteException"))
                            {
                                // A unique-constraint failure from SQLite gets a 1 ms pause; the
                                // status stays Running, so the next pass fetches the files again
                                // and retries.
                                if (ex.Message.ToUpper().Contains("UNIQUE"))
                                {
                                    // this happens from time to time when there are multiple crc processes running
                                    // so to keep things simple a short delay is used to let process catch up

                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "Sleeping", "Sleeping to allow delete job to run " + ex, LogLevels.Diagnostic);
                                    Thread.Sleep(1);
                                }
                                else
                                {
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "Not Sleeping", "Sql exception not treated as unique constraint " + ex, LogLevels.Diagnostic);
                                }
                            }
                            else
                            {
                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessAddFileToFileLinkTableQueue", "Rolling Back Transaction " + ex, LogLevels.Diagnostic);
                            }
                            // Every commit failure rolls back, whatever kind of exception it was.
                            wip.RollbackTransaction();
                        }
                    }
                    else
                    {
                        // Stops busy loop
                        if (addFileToFileLinkTableLoopStatus == LoopStatusEnum.RepeatOnceMore)
                        {
                            addFileToFileLinkTableLoopStatus = LoopStatusEnum.Exit;
                        }
                        else
                        {
                            addFileToFileLinkTableLoopStatus = LoopStatusEnum.RepeatOnceMore;
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Errors are logged and the loop carries on with the status unchanged, so the
                    // same state is tried again on the next pass.
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "AddFileToFileLinkTableQueue",
                                                   "Process Add File To File Link Table Queue Error:" + ex,
                                                   LogLevels.Diagnostic);
                }
                finally
                {
                    if (wip != null)
                    {
                        wip.Dispose();
                        wip = null;
                    }
                }
            }
        }
        #endregion
        #region Thumbnails helper methods.

        /// <summary>
        /// The body is empty, so calling this has no effect.
        /// </summary>
        private void RefreshSearchHelperIfPresent()
        {
        }

        #endregion Thumbnails helper methods.

        #region Example tag helper methods.

        public void CallProcessBasicTaggingQueueAsync()
        {
            // Hands CallProcess the thread field by reference, along with the worker method, a
            // thread name and the handle that worker waits on.
            CallProcess(ref basicTaggingQueueThread, ProcessBasicTaggingQueue, "RummageBasicTagging", basicTaggingThreadwh);
        }

        #endregion
    }
}
