/*
 * Gives imported files their basic tags: one or more tags for the file extension and one tag per
 * folder name in the import path, each linked to the file by an association record. Each pass
 * opens a fresh unit of work and caches extension and folder tags in dictionaries that last for
 * that pass, so files sharing a folder or extension reuse the same tags. It skips file-tag pairs
 * that already exist, commits, and hands the processed file ids to the shared fileImportChanges
 * queue for a separate DB-changes step. The basicTagLoopStatus field moves between Running,
 * DBOperationPending, RepeatOnceMore and Exit, and wait handles park the thread between passes
 * until it is signalled. The loop ends only when abortAllThreads is set.
 */
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.LoggingCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Lanteno.Utils.TaskControl;

namespace Lanteno.Rummage.Business
{
    /// <summary>
    /// Manages the indexing of file fields and contents, and the indexing of files
    /// Indexing of files can also be performed based on a schedule.
    /// </summary>
    public partial class BusinessIndexAndCapture : IIndexAndCapture, IDisposable
    {
        #region Basic Tagging (Tagging of file type. Done separately form deeper  IxxxxStatsFilter IFileContentFilters filters)
        /// <summary>
        /// Each iteration of the outer loop is one tagging pass over the files that
        /// FilesNeedingBasicTagging reports. An exception anywhere in a pass is logged, and the
        /// loop goes on to the next pass.
        /// </summary>
        public void ProcessBasicTaggingQueue()
        {
            // Declared outside the try so the finally block can dispose whatever unit of work the
            // pass opened. It is reset to null there so a later pass that fails before opening one
            // does not dispose it again.
            IUnitOfWork db = null;
            while (!abortAllThreads)
            {
                try
                {
                    #region  Standby Logic
                    // Exit is reached only after two empty passes in a row. The thread then sleeps
                    // until basicTaggingThreadwh is signalled or the long timeout elapses, and
                    // resumes as Running either way.
                    if (basicTagLoopStatus == LoopStatusEnum.Exit)
                    {
                        StatusManager.RefreshStatus(false);
                        basicTaggingThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);
                        // Checking abort after the wait keeps a shutdown signal from starting
                        // another pass.
                        if (abortAllThreads)
                            break;
                        // Reset so that the next Exit state blocks again rather than passing
                        // straight through on an old signal.
                        basicTaggingThreadwh.Reset();
                        basicTagLoopStatus = LoopStatusEnum.Running;
                    }
                    else if (basicTagLoopStatus == LoopStatusEnum.DBOperationPending)
                    {
                        // DBOperationPending is set after a pass queues its changes. This waits
                        // with no timeout for ewhBasicTagging, which the method resets just before
                        // queuing.
                        ewhBasicTagging.WaitOne();
                        if (abortAllThreads)
                            break;
                        basicTagLoopStatus = LoopStatusEnum.Running;
                    }
                    // When the helper reports that the previous tagging run is still being
                    // processed, the rest of this pass is skipped and the loop starts over.
                    if (StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum.FileTagging, ewhBasicTagging, "ProcessBasicTaggingQueue", "Skipped Starting basic Tagging as still processing last run"))
                        continue;
                    #endregion

                    // Find files that need Tags Basic Indexed
                    db = repository.GetNewUnitOfWork();

                    // Keyed by the upper-cased full import path, so a second file in the same
                    // folder reuses the tag list without splitting the path again.
                    Dictionary<string, List<ITagText>> folderTagsDictionary = new Dictionary<string, List<ITagText>>();
                    // Keyed by a single upper-cased folder name, so a name that appears in several
                    // paths maps to one tag.
                    Dictionary<string, ITagText> folderTagsDictionayByFolderName = new Dictionary<string, ITagText>();
                    // Keyed by the upper-cased extension. Its value is every tag
                    // AddFileExtTagsIfMissing returned for that extension.
                    Dictionary<string, List<ITagText>> fileExtTagsDictionary = new Dictionary<string, List<ITagText>>();

                    // These hard-coded tags are ensured before any folder tag is created, because
                    // AddTagIfMissing below takes the folder master tag and type. The
                    // FullFileNameText result is not kept; the call only makes sure that type
                    // exists.
                    IBaseTag masterFoldersTag = bus.GetHardCodedMasterTagAddIfMissing(ref db, RummageHardCodedMasterTags.MasterFolders);
                    ITypeTag folderTypeTag = bus.GetHardCodedTagTypeAddIfMissing(ref db, RummageHardCodedTagTypes.FolderType);
                    bus.GetHardCodedTagTypeAddIfMissing(ref db, RummageHardCodedTagTypes.FullFileNameText);

                    List<string> TagAssociationDuplicates = null;
                    List<IFileImport> filesToBasicTag = bus.FilesNeedingBasicTagging(ref db).ToList();
                    if (filesToBasicTag != null && filesToBasicTag.Count > 0)
                    {
                        // Loads every association in memory as "fileOid-tagOid" strings. For
                        // example, file 12 linked to tag 7 gives "12-7". The loops below check
                        // this list before creating a link.
                        TagAssociationDuplicates =
                            (from y in repository.GetIQuerableListOfRecords<IFileTagAssociation>(db).ToList()
                             where y.IFileToBeAssociatedWith != null && y.IAssociatedTag != null
                             select string.Concat(y.IFileToBeAssociatedWith.Oid, "-", y.IAssociatedTag.Oid)).ToList();
                    }

                    // Holds the Oid of each file visited in this pass. It is later passed to the
                    // DB-changes step.
                    List<int> filesBasicTagged = new List<int>();
                    foreach (IFileImport file in filesToBasicTag)
                    {
                        // Throttles the loop when CPU use is high while the user is active.
                        IdleTimeFinder.SleepProcessIfUsingToMuchCPUAndUserUsingComputer();
                        List<ITagText> folderTags = new List<ITagText>();
                        List<IBaseTag> fileTags = new List<IBaseTag>();

                        List<ITagText> extTag = null;
                        try
                        {
                            if (pauseThread)
                                ewh.WaitOne();

                            if (LantenoLoggingCore.SendToDebugView)
                            {
                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingLoop", "Start Basic Tagging File: " + file.Oid + "-" + file.FullFileNameForImport);
                            }

                            // Remove old Extension tag
                            if (!string.IsNullOrEmpty(file.FileOldExtension))
                            {
                                #region Extension option
                                // Single throws when no tag, or more than one, matches the old
                                // extension. That exception falls to the per-file catch, which
                                // skips the rest of this file's tagging.
                                string keyForOldExtension = file.FileOldExtension.ToUpper();
                                ITagText oldFileExtTag = repository.GetIQuerableListOfRecords<ITagText>(db).Single(x => x.RummageHardCodedMasterTagType == RummageHardCodedMasterTags.FileExtensionType && x.HashOfTagData == keyForOldExtension);
                                file.IFileLink.RemoveLinkedTag(oldFileExtTag);
                                #endregion
                            }

                            #region remove old folders not found in new folders
                            if (!string.IsNullOrEmpty(file.FileOldFolder))
                            {
                                // Both separator characters are split on. For example, old
                                // "C:\A\B" and new "C:\A\C" leave B as the only old folder missing
                                // from the new path, so only B's tag is unlinked. The match is
                                // exact and case-sensitive.
                                string[] oldFolders = file.FileOldFolder.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                string[] newFolders = file.FilePathForImport.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                foreach (string oldFolder in  oldFolders)
                                {
                                    // The per-folder try means an old folder with no matching tag
                                    // is silently skipped, and the other folders are still
                                    // checked.
                                    try {
                                        if (!newFolders.Contains(oldFolder))
                                        {
                                            ITagText oldFolderTag = repository.GetIQuerableListOfRecords<ITagText>(db).Single(x => x.RummageHardCodedMasterTagType == RummageHardCodedMasterTags.MasterFolders && x.HashOfTagData == oldFolder.ToUpper());
                                            file.IFileLink.RemoveLinkedTag(oldFolderTag);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }                                
                            }
                            #endregion

                            #region IFileLink + Extension indexing

                            // Extension tags are fetched or created once per upper-cased extension
                            // in a pass. All of them are linked to the file.
                            string key = file.FileExtensionForImport.ToUpper();
                            if (!fileExtTagsDictionary.ContainsKey(key))
                            {
                                extTag = bus.AddFileExtTagsIfMissing(ref db, key, null);
                                fileExtTagsDictionary.Add(key, extTag);
                            }
                            else
                            {
                                extTag = fileExtTagsDictionary[key];
                            }

                            foreach (IBaseTag t in extTag)
                            {
                                fileTags.Add(t);
                            }

                            #endregion

                            #region Folder Indexing

                            string keyFolder = file.FilePathForImport.ToUpper();
                            if (!folderTagsDictionary.ContainsKey(keyFolder))
                            {
                                // Empty segments, such as those from a leading or doubled
                                // separator, are dropped by the whitespace check below.
                                string[] folders = file.FilePathForImport.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                foreach (string folder in folders)
                                {
                                    try
                                    {
                                        if (!string.IsNullOrWhiteSpace(folder))
                                        {
                                            if (!folderTagsDictionayByFolderName.ContainsKey(folder.ToUpper()))
                                            {
                                                // Finds or creates the tag under the folder master
                                                // tag and folder type. The tag gets the folder's
                                                // original casing, while the cache key is upper
                                                // case.
                                                ITagText newTag = bus.AddTagIfMissing<ITagText, string>(
                                                                              ref db,
                                                                              folder,
                                                                               "",
                                                                              folderTypeTag,
                                                                              masterFoldersTag,
                                                                              false,
                                                                              masterFoldersTag.RummageHardCodedMasterTagType);
                                                folderTagsDictionayByFolderName.Add(folder.ToUpper(), newTag);
                                                folderTags.Add(newTag);
                                            }
                                            else
                                            {
                                                ITagText existingFolderTag = folderTagsDictionayByFolderName[folder.ToUpper()];
                                                // Keeps a path that repeats a folder name, such as
                                                // "Docs\Old\Docs", from listing the same tag twice.
                                                if (!folderTags.Contains(existingFolderTag))
                                                {
                                                    folderTags.Add(existingFolderTag);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        // A failure on one folder is logged, and the remaining
                                        // folders in the path are still processed.
                                        LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingQueue", "Process Basic Tagging Queue1 Error: " + err.ToString());
                                    }

                                }
                                // Cached even when some folders failed, so later files with the
                                // same path get the same partial list.
                                folderTagsDictionary.Add(keyFolder, folderTags);
                            }
                            else
                            {
                                folderTags = folderTagsDictionary[keyFolder];
                            }
                            #endregion

                            // The first extension tag becomes the file link's type tag. An empty
                            // list throws here, and the outer catch then skips all associations
                            // for this file.
                            file.IFileLink.ITagForType = extTag[0];
                            IFileTagAssociation association = null;
                            foreach (IBaseTag t in fileTags)
                            {
                                try
                                {
                                    // Each new association is saved into the unit of work and its
                                    // key is added to the list. This stops the same file-tag pair
                                    // from being created twice within the pass.
                                    if (!TagAssociationDuplicates.Contains(file.IFileLink.Oid.ToString() + "-" + t.Oid.ToString()))
                                    {
                                        association = repository.CreateRecord<IFileTagAssociation>(db);
                                        association.IAssociatedTag = t;
                                        association.IFileToBeAssociatedWith = file.IFileLink;
                                        association.Save();
                                        TagAssociationDuplicates.Add(file.IFileLink.Oid.ToString() + "-" + t.Oid.ToString());
                                    }
                                }
                                catch (Exception err)
                                {
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingQueue", "Process Basic Tagging Queue2 Error: " + err.ToString());
                                }

                            }
                            // Folder tags are linked the same way. The per-tag try lets one failed
                            // save leave the other links in place.
                            foreach (ITagText t in folderTags)
                            {
                                try
                                {
                                    if (!TagAssociationDuplicates.Contains(file.IFileLink.Oid.ToString() + "-" + t.Oid.ToString()))
                                    {
                                        association = repository.CreateRecord<IFileTagAssociation>(db);
                                        association.IAssociatedTag = t;
                                        association.IFileToBeAssociatedWith = file.IFileLink;
                                        association.Save();
                                        TagAssociationDuplicates.Add(file.IFileLink.Oid.ToString() + "-" + t.Oid.ToString());
                                    }
                                }
                                catch (Exception err)
                                {
                                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingQueue", "Process Basic Tagging Queue3 Error: " + err.ToString());
                                }

                            }
                        }
                        catch (Exception err)
                        {
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingQueue", "Process Basic Tagging Queue final Error:" + err.ToString());
                        }
                        // This sits outside the per-file try, so a file whose tagging threw is
                        // still counted and passed on as processed.
                        filesBasicTagged.Add(file.Oid);
                    }

                    if (filesBasicTagged != null && filesBasicTagged.Count > 0)
                    {
                        try
                        {
                            // Committing before queuing means the DB-changes step works on
                            // associations that are already saved.
                            db.CommitChanges();
                            try
                            {        // LOCK for DB Changes by syncing destination
                                // The status is set and ewhBasicTagging reset before queuing, so
                                // the next iteration waits in DBOperationPending until the changes
                                // step signals.
                                basicTagLoopStatus = LoopStatusEnum.DBOperationPending;
                                MultiThreadObjectChangesTransfer mtb = new MultiThreadObjectChangesTransfer(FileImportDBOperationEnum.FileTagging, filesBasicTagged, (int)FileImportDBOperationEnum.FileTagging);
                                ewhBasicTagging.Reset();
                                fileImportChanges.Enqueue(mtb);
                                if (this.StatusManager != null)
                                    this.StatusManager.DecrementFilesToBasicIndex(filesToBasicTag.Count);
                                CallProcessDBChangesAsync();
                            }
                            catch (Exception ecnq)
                            {
                                // If queuing fails, the status goes back to Running so the next
                                // iteration does not wait on changes that were never queued.
                                basicTagLoopStatus = LoopStatusEnum.Running;
                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingQueue", "Enqueue " + ecnq.ToString()); 
                            }
                        }
                        catch (Exception err)
                        {
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingQueue", "Rolling Back Transaction " + err.ToString()); 
                            // Discards this pass's uncommitted associations and tag changes when
                            // the commit throws.
                            db.RollbackTransaction();
                        }
                    }
                    else
                    {
                        if (LantenoLoggingCore.SendToDebugView)
                        {
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingQueue", "Ended Index and BasicTagging");
                        }

                        // The first empty pass sets RepeatOnceMore and the second sets Exit. This
                        // gives one more look for late-arriving files before the thread sleeps.
                        if (basicTagLoopStatus == LoopStatusEnum.RepeatOnceMore)
                            basicTagLoopStatus = LoopStatusEnum.Exit;
                        else
                            basicTagLoopStatus = LoopStatusEnum.RepeatOnceMore;

                        // Honours a pause request before the next pass begins.
                        if (pauseThread)
                            ewh.WaitOne();
                    }
                }//retry loop
                catch (Exception err)
                {
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessBasicTaggingQueue", "Process Basic Tagging Error: " + err.ToString());
                }
                finally
                {
                    // Runs after every pass, including skipped and failed ones, so each pass
                    // starts with a new unit of work.
                    if (db != null)
                    {
                        db.Dispose(); db = null;
                    }
                }
            }// outer loop
        }
        #endregion

        #region Indexing Logic
        public void CallProcessIndexFileQueueAsync()
        {
            // Passes the index thread field by ref so CallProcess can assign it, along with
            // ProcessIndexFileQueue, a thread name and the index wait handle.
            CallProcess(ref indexQueueThread, ProcessIndexFileQueue, "RummageIndexingThread", indexThreadwh);
        }
        #endregion

    }
}
