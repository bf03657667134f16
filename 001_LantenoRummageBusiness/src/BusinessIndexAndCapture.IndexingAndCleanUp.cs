/*
 * Runs two long-lived worker loops. One indexes file contents and detects text tags; the other
 * processes file-import records that are ready for clean-up. Both loops cycle through the statuses
 * Running, RepeatOnceMore, Exit and DBOperationPending. Each sleeps on its own wake handle after
 * two empty passes, and blocks on its own event while its batch of results waits in the
 * fileImportChanges queue for the DB operation that CallProcessDBChangesAsync starts. For each
 * file, IndexFileInternal reads the text, adds it to the search index once per content hash, and
 * has InnerInnerLoopIndex match each text tag, recording hits in the shared tagIds map that the
 * index loop turns into new file-tag associations. Both loops honour the shared pauseThread flag
 * and stop once abortAllThreads is set.
 */
namespace Lanteno.Rummage.Business
{
    #region Using Directives

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    using Lanteno.Rummage.Interfaces;
    using Lanteno.Rummage.Interfaces.Business;
    using Lanteno.Rummage.Interfaces.Enums;
    using Lanteno.Rummage.Interfaces.Other;
    using Lanteno.Rummage.Interfaces.Repository;
    using Lanteno.Utils.Interfaces.Other;
    using Lanteno.Utils.Interfaces.Repository;
    using Lanteno.Utils.Interfaces.Settings;
    using Lanteno.Utils.LoggingCore;
    using Lanteno.Utils.TaskControl;

    #endregion

    public partial class BusinessIndexAndCapture : IIndexAndCapture, IDisposable
    {
        public void ProcessIndexFileQueue()
        {
            // storeCompleteTxt simply mirrors StoreCompleteTextInLuceneIndex and is passed to the
            // indexer for every file in every pass.
            var storeCompleteTxt = true;
            if (this.settingsForCapture.StoreCompleteTextInLuceneIndex == false)
            {
                storeCompleteTxt = false;
            }
            // Normalises the configured extensions so they compare with FileInfo.Extension after
            // its dot is removed and it is upper-cased: ".pdf, .doc" becomes "PDF, DOC" and splits
            // on comma, semicolon and space into "PDF", "" and "DOC".
            var extensionsToIndexLst = this.indexSettings.FileExtensionsToIndex.ToUpper().Replace(".", string.Empty).Split(',', ';', ' ');

            // Declared outside the loop so the finally block can dispose whatever unit of work
            // this pass ended up holding, including one replaced through the ref parameters of the
            // bus calls.
            IUnitOfWork unitOfWork = null;
            while (!abortAllThreads)
            {
                // Set to true only once this pass has handed indexDict to the DB queue; the catch
                // block reads it to decide whether the status counts still need restoring.
                var needToEnqueue = false; 
                try
                {
                    // Exit is reached after two empty passes: the thread refreshes status, then
                    // sleeps until indexThreadwh is signalled or the long timeout elapses, and
                    // resets the handle so the next sleep blocks again.
                    if (this.indexLoopStatus == LoopStatusEnum.Exit)
                    {
                        this.StatusManager.RefreshStatus(false);
                        this.indexThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);
                        // abortAllThreads is checked right after each wait so a shutdown that
                        // wakes the thread ends the loop without starting another pass.
                        if (this.abortAllThreads)
                        {
                            break;
                        }
                        this.indexThreadwh.Reset();
                        this.indexLoopStatus = LoopStatusEnum.Running;
                    }
                    else if (this.indexLoopStatus == LoopStatusEnum.DBOperationPending)
                    {
                        // Pause Thread until records commited to DB
                        this.ewhIndex.WaitOne();
                        // ewhIndex is reset just before a batch is enqueued, so this wait lasts
                        // until the DB side signals it for that batch.
                        if (this.abortAllThreads)
                        {
                            break;
                        }
                        this.indexLoopStatus = LoopStatusEnum.Running;
                    }

                    // When this check returns true the pass is skipped and the loop starts over,
                    // re-evaluating the status before doing any work.
                    if (this.StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum.FileIndexed, this.ewhIndex,  "ProcessIndexFileQueue", "Skipped Index as still processing Data from last run", true))
                    {
                        continue;
                    }
                    unitOfWork = repository.GetNewUnitOfWork();
                    // A fresh unit of work per pass keeps the records read, the associations
                    // created and the commit or rollback below within one scope.
                    var fileImportRecordsList = this.bus.FilesNeedingContentsIndexing(ref unitOfWork).ToList();
                    if (fileImportRecordsList != null && fileImportRecordsList.Count > 0)
                    {
                        // These tags are handed to IndexFileInternal as tagsInSystem. tagIds is
                        // then rebuilt from the stored file-tag associations, keyed
                        // "fileOid-tagOid" with Item1 true, so a later TryAdd under the same key
                        // from InnerInnerLoopIndex fails and no duplicate link is created.
                        var nonTagFileAssocList = this.bus.GetTagsForFindingInTxtOfFiles(ref unitOfWork).ToList();

                        // Create TaglinkList

                        this.tagIds =
                            new ConcurrentDictionary<string, Tuple<bool, ISimpleFileLink, IBaseTag>>(
                                this.repository.GetIQuerableListOfRecords<IFileTagAssociation>(unitOfWork)
                                    .Where(y => y.IFileToBeAssociatedWith != null && y.IAssociatedTag != null)
                                    .ToList()
                                    .ToDictionary(x => x.IFileToBeAssociatedWith.Oid + "-" + x.IAssociatedTag.Oid, x => new Tuple<bool, ISimpleFileLink, IBaseTag>(true, x.IFileToBeAssociatedWith, x.IAssociatedTag)));
                        // A fresh map per pass; IndexFileInternal stores each file's Oid in it,
                        // with true when the file was indexed and false otherwise, and it becomes
                        // the batch sent to the DB side.
                        this.indexDict = new ConcurrentDictionary<int, bool>();

                        // Files are processed one after another; an exception from one file is
                        // logged and the loop moves on to the next, and a set pause flag holds the
                        // thread on ewh between files.
                        foreach (var imp in fileImportRecordsList)
                        {
                            try
                            {
                                if (this.pauseThread)
                                {
                                    this.ewh.WaitOne();
                                }

                                this.IndexFileInternal(this.fileIndexer, this.fileIndexSearcher, this.fileTxtReader, storeCompleteTxt, extensionsToIndexLst, nonTagFileAssocList, imp);
                            }
                            catch (Exception ex)
                            {
                                LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessIndexFileQueue", "Process IndexFile Queue Innner Error:" + ex.ToString(), LogLevels.Diagnostic);
                            }
                        }

                        IBaseTag tag;

                        // Save new Links references to detected tags
                        IFileTagAssociation newLinkBetweenFileAndTag = null;

                        // Entries whose Item1 is still false were added during this pass by
                        // InnerInnerLoopIndex and have no stored association, so each becomes a
                        // new IFileTagAssociation record in the same unit of work.
                        if (tagIds.Count > 0)
                        {
                            var keyValuePairsListNonUsedTags =
                                tagIds.Where(x => x.Value.Item1 == false).ToList();
                            foreach (var keyValuePair in keyValuePairsListNonUsedTags)
                            {
                                var fileNameLinkToSimpleFile = keyValuePair.Value.Item2;
                                newLinkBetweenFileAndTag = this.repository.CreateRecord<IFileTagAssociation>(unitOfWork);
                                tag = keyValuePair.Value.Item3;
                                newLinkBetweenFileAndTag.IAssociatedTag = tag;
                                newLinkBetweenFileAndTag.IFileToBeAssociatedWith = fileNameLinkToSimpleFile;
                                newLinkBetweenFileAndTag.Save();
                            }
                        }

                        try
                        {
                            // All new associations are committed together; if the commit throws,
                            // the whole transaction is rolled back and only a diagnostic message
                            // is logged.
                            unitOfWork.CommitChanges();
                            if (LantenoLoggingCore.SendToDebugView)
                            {
                                LantenoLoggingCore.Log(
                                    "BusinessIndexAndCapture",
                                    "ProcessIndexFileQueue",
                                    "End Indexing Loop",
                                    LogLevels.Diagnostic);
                            }
                        }
                        catch
                        {
                            LantenoLoggingCore.Log(
                                "BusinessIndexAndCapture",
                                "ProcessIndexFileQueue",
                                "Rolling Back Transaction ",
                                LogLevels.Diagnostic);
                            unitOfWork.RollbackTransaction();
                        }
                    }

                    // indexDict is set to null after a batch is enqueued, so it has entries here
                    // only when files were processed in this pass.
                    if (this.indexDict != null && this.indexDict.Count > 0)
                    {
                        // Enque Index list for DB update
                        try
                        {
                            // The status is set before the event is reset and the batch enqueued,
                            // so the next iteration waits on ewhIndex instead of reading records
                            // whose changes are not yet applied.
                            this.indexLoopStatus = LoopStatusEnum.DBOperationPending;

                            var indexObj = new MultiThreadObjectChangesTransfer(
                                FileImportDBOperationEnum.FileIndexed,
                                this.indexDict, 
                                (int)FileImportDBOperationEnum.FileIndexed);

                            // Resetting before the enqueue means a signal raised by the DB side
                            // after it picks up this batch is not cleared afterwards.
                            this.ewhIndex.Reset();
                            this.fileImportChanges.Enqueue(indexObj);
                            needToEnqueue = true;
                            this.indexDict = null;
                            // Call DB Operation
                            this.CallProcessDBChangesAsync();
                        }
                        catch (Exception ex)
                        {
                            // If building or enqueuing the batch fails, the loop returns to
                            // Running so the next pass is not left waiting on an event no batch
                            // will set.
                            this.indexLoopStatus = LoopStatusEnum.Running;
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessIndexFileQueue", "Enqueue " + ex.ToString(), LogLevels.Diagnostic);
                        }
                    }
                    else
                    {
                        // No batch this pass: the first empty pass sets RepeatOnceMore and the
                        // second sets Exit, so two consecutive empty passes are needed before the
                        // thread sleeps on indexThreadwh.
                        if (this.indexLoopStatus == LoopStatusEnum.RepeatOnceMore)
                        {
                            this.indexLoopStatus = LoopStatusEnum.Exit;
                        }
                        else
                        {
                            this.indexLoopStatus = LoopStatusEnum.RepeatOnceMore;
                        }
                        if (this.pauseThread)
                        {
                            this.ewh.WaitOne();
                        }
                    }

                }
                catch (Exception ex)
                {
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessIndexFileQueue", "Process Index File 2 Error: " + ex.ToString(), LogLevels.Diagnostic);
                    // When the failure came before the batch was enqueued, the status manager's
                    // to-index total is incremented once per file recorded in indexDict, because
                    // those results never reached the DB side.
                    if (needToEnqueue == false && this.indexDict != null && this.indexDict.Any())
                    {
                        for (var i = 0; i < this.indexDict.Count; i++)
                        {
                            this.StatusManager.IncrementTotalFilesToIndexWithLucene(false);
                        }
                    }
                }
                finally
                {
                    // tagIds is cleared after every pass so the next pass rebuilds it from the
                    // stored associations.
                    this.tagIds = null;
                    if (unitOfWork != null)
                    {
                        unitOfWork.Dispose();
                        unitOfWork = null;
                    }
                }
            }
        }

        /// <summary>
        /// Handles one import record. It relies on the caller having set indexDict and tagIds, and
        /// it records the file's Oid in indexDict and decrements the status count whether the file
        /// is indexed, missing, or fails with an exception.
        /// </summary>
        private void IndexFileInternal(
            IIndexer fileIndexer,
            IIndexSearcher fileIndexSearcher,
            IFileTextReader fileTxtReader,
            bool storeAllContentInIndex,
            string[] extensionsToIndexLst,
            List<IBaseTag> tagsInSystem,
            IFileImport imp)
        {
            try
            {
                if (LantenoLoggingCore.SendToDebugView)
                {
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "IndexFileInternal", "Start Indexing File: " + imp.Oid + "-" + imp.FullFileNameForImport, LogLevels.Diagnostic);
                }

                // Throttles this worker before the expensive text read when CPU use and user
                // activity call for it.
                IdleTimeFinder.SleepProcessIfUsingToMuchCPUAndUserUsingComputer();

                var oFileInfo = new FileInfo(imp.FullFileNameToUseDuringProcessing);
                if (oFileInfo.Exists)
                {
                    string txtInFile = null;

                    // Text is extracted only for listed extensions; other files keep empty text,
                    // so they still reach the index and the tag loop but cannot match any tag.
                    if (extensionsToIndexLst.Contains(oFileInfo.Extension.Replace(".", string.Empty).ToUpper()))
                    {
                        txtInFile = fileTxtReader.TextContent(imp.FullFileNameToUseDuringProcessing, true);
                    }

                    if (txtInFile == null)
                    {
                        txtInFile = string.Empty;
                    }

                    if (txtInFile != null)
                    {
                        // The array keeps word order and duplicates for multi-word phrase
                        // matching, while the hash set gives fast single-word lookups; both are
                        // upper-case so they compare directly with upper-cased tag words.
                        var wordsFromFileArray = wordSplitRegex.Split(txtInFile.ToUpper())
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .ToArray();

                        var wordsFromFileHashset = new HashSet<string>(wordsFromFileArray);

                        // The index is keyed by the file's content hash, so two imports with
                        // identical content share one index entry and only the first is indexed.
                        if (!fileIndexSearcher.DoesFileExistInIndex(imp.HashOfFile))
                        {
                            fileIndexer.IndexFile(null, txtInFile, imp.HashOfFile, storeAllContentInIndex, false);
                        }

                        // With MaxParallelThreadsPerTask at zero the tags are checked
                        // sequentially; otherwise that value caps the number of concurrent
                        // workers. tagIds is a ConcurrentDictionary, so workers add matches to it
                        // concurrently.
                        if (this.MaxParallelThreadsPerTask != 0)
                        {
                            Parallel.ForEach(tagsInSystem, new ParallelOptions { MaxDegreeOfParallelism = this.MaxParallelThreadsPerTask }, (tag, LoopState) =>
                            {
                                    if (this.pauseThread)
                                    {
                                        this.ewh.WaitOne();
                                    }

                                    this.InnerInnerLoopIndex(imp, wordSplitRegex, wordsFromFileArray, wordsFromFileHashset, tag);
                            });
                        }
                        else
                        {
                            foreach (var tag in tagsInSystem)
                            {
                                if (this.pauseThread)
                                {
                                    this.ewh.WaitOne();
                                }

                                this.InnerInnerLoopIndex(imp, wordSplitRegex, wordsFromFileArray, wordsFromFileHashset, tag);
                            }
                        }

                        // remove flag and reset
                        this.indexDict.TryAdd(imp.Oid, true);
                        // The decrement is made after the Oid is recorded; the same
                        // record-then-decrement pair appears on the missing-file and exception
                        // paths.
                        if (this.StatusManager != null)
                        {
                            this.StatusManager.DecrementFilesToIndexWithLucene();
                        }
                    }
                    else
                    {
                        // remove flag and reset
                        this.indexDict.TryAdd(imp.Oid, false);
                        if (this.StatusManager != null)
                        {
                            this.StatusManager.DecrementFilesToIndexWithLucene();
                        }
                    }

                    if (LantenoLoggingCore.SendToDebugView)
                    {
                        LantenoLoggingCore.Log("BusinessIndexAndCapture", "IndexFileInternal", "End Indexing File: " + imp.Oid + "-" + imp.FullFileNameForImport, LogLevels.Diagnostic);
                    }
                }
                else
                {
                    // remove flag and reset
                    if (LantenoLoggingCore.SendToDebugView)
                    {
                        LantenoLoggingCore.Log(
                            "BusinessIndexAndCapture",
                            "IndexFileInternal",
                            "Indexing File does not exist: " + imp.Oid + "-" + imp.FullFileNameForImport,
                            LogLevels.Diagnostic);
                    }

                    // A file that no longer exists at its processing path is still recorded, with
                    // false, so the batch accounts for it.
                    this.indexDict.TryAdd(imp.Oid, false);
                    if (this.StatusManager != null)
                    {
                        this.StatusManager.DecrementFilesToIndexWithLucene();
                    }
                }
            }
            catch (Exception ex)
            {
                LantenoLoggingCore.Log(
                    "BusinessIndexAndCapture",
                    "IndexFileInternal",
                    "Exception: " + ex.ToString(),
                    LogLevels.Diagnostic);

                // remove flag and reset
                this.indexDict.TryAdd(imp.Oid, false);
                if (this.StatusManager != null)
                {
                    this.StatusManager.DecrementFilesToIndexWithLucene();
                }
            }
        }

        /// <summary>
        /// Reports whether arrayToLookFor occurs as a contiguous run in arrayToLookIn, comparing
        /// ordinally and ignoring case. For example, looking for "RED","DOG" in
        /// "THE","BIG","RED","DOG" gives len 2, start positions 0 to 2, and a match at 2.
        /// </summary>
        public static bool FindArrayInsideArray(string[] arrayToLookIn, string[] arrayToLookFor)
        {
            // A null or empty search array returns false without searching.
            if (arrayToLookFor != null && arrayToLookFor.Length > 0)
            {
                try
                {
                    var len = arrayToLookFor.Length;

                    // A search array longer than the text cannot fit, so the result is false
                    // before any comparison.
                    if (arrayToLookIn.Length < len)
                    {
                        {
                            if (LantenoLoggingCore.SendToDebugView)
                            {
                                LantenoLoggingCore.Log(
                                    "BusinessIndexAndCapture",
                                    "FindArrayInsideArray",
                                    "File text less than length of tag",
                                    LogLevels.Diagnostic);
                            }
                        }
                        return false;
                    }

                    // The upper bound Length - len + 1 stops the window where its last word lines
                    // up with the last word of the text, so i + j never runs past the array.
                    for (var i = 0; i < arrayToLookIn.Length - len + 1; i++)
                    {
                        var match = true;
                        for (var j = 0; j < len; j++)
                        {
                            if (arrayToLookIn[i + j].Equals(arrayToLookFor[j], StringComparison.OrdinalIgnoreCase) == false)
                            {
                                match = false;
                                break;
                            }
                        }

                        if (match)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a null text array or a null element, is logged and
                    // the method returns false.
                    LantenoLoggingCore.Log(
                        "BusinessIndexAndCapture",
                        "FindArrayInsideArray",
                        ex.ToString(),
                        LogLevels.Diagnostic);
                }
            }

            return false;
        }

        /// <summary>
        /// Only ITagText tags are matched. Tag text is split with the same regex as the file text,
        /// blank pieces dropped on both sides, and both sides are in upper case, so the words
        /// compare equal.
        /// </summary>
        private void InnerInnerLoopIndex(IFileImport imp, Regex pattern, string[] wordsFromFileArray, HashSet<string> wordsFromFileHashset, IBaseTag tag)
        {
            // IsAssignableFrom also accepts any type that implements or derives from ITagText, not
            // only the exact type.
            if (typeof(ITagText).IsAssignableFrom(tag.GetType()))
            {
                {
                    var tagPredicted = (ITagText)tag;
                    if (tagPredicted.TagData != null)
                    {
                        var wordsFromTag = pattern.Split(tagPredicted.TagData.ToUpper())
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .ToArray();

                        // A tag whose text is all separators splits into nothing and matches no
                        // file.
                        if (wordsFromTag != null && wordsFromFileHashset != null && wordsFromTag.Length > 0)
                        {
                            var numberOfwordInTag = wordsFromTag.Length;
                            if (numberOfwordInTag == 1)
                            {
                                // The key uses the same "fileOid-tagOid" format as the map built
                                // from stored associations, so TryAdd fails for a file-tag pair
                                // that is already linked.
                                if (wordsFromFileHashset.Contains(wordsFromTag[0]))
                                {
                                    this.tagIds.TryAdd(
                                        imp.IFileLink.Oid + "-" + tag.Oid,
                                        new Tuple<bool, ISimpleFileLink, IBaseTag>(false, imp.IFileLink, tagPredicted));
                                    return;
                                }
                            }
                            else if (wordsFromFileHashset.Contains(wordsFromTag[0]) && wordsFromFileHashset.Contains(wordsFromTag[1]) && FindArrayInsideArray(wordsFromFileArray, wordsFromTag))
                            {
                                    this.tagIds.TryAdd(imp.IFileLink.Oid + "-" + tag.Oid, new Tuple<bool, ISimpleFileLink, IBaseTag>(false, imp.IFileLink, tagPredicted));
                                    return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands the clean-queue thread field by reference, along with the worker method, the
        /// thread name and the wake handle, to CallProcess.
        /// </summary>
        public void CallProcessCleanQueueAsync()
        {
            this.CallProcess(ref this.cleanQueueQueueThread, this.ProcessCleanQueue, "RummageCleanQueueThread", this.cleanQueueThreadwh);
        }

        /// <summary>
        /// Runs the same status cycle as the index loop, using cleanLoopStatus, cleanQueueThreadwh
        /// and ewhCleanup, and sends each pass's cleanupDict to the DB queue as a FileCleanedUp
        /// batch.
        /// </summary>
        private void ProcessCleanQueue()
        {
            IUnitOfWork unitOfWork = null;
            while (!this.abortAllThreads)
            {
                try
                {
                    if (this.cleanLoopStatus == LoopStatusEnum.Exit)
                    {
                        this.StatusManager.RefreshStatus(false);
                        this.cleanQueueThreadwh.WaitOne(c_longWaitTimeoutMilliseconds);
                        if (this.abortAllThreads)
                        {
                            break;
                        }
                        this.cleanQueueThreadwh.Reset();
                        this.cleanLoopStatus = LoopStatusEnum.Running;
                    }
                    else if (this.cleanLoopStatus == LoopStatusEnum.DBOperationPending)
                    {
                        // Pause Thread until records commited to DB
                        this.ewhCleanup.WaitOne();
                        if (this.abortAllThreads)
                        {
                            break;
                        }
                        this.cleanLoopStatus = LoopStatusEnum.Running;
                    }

                    // A true result skips the pass and restarts the loop before any unit of work
                    // is opened.
                    if (this.StartOfProcessDBCheckIfWaitAndContinue(FileImportDBOperationEnum.FileCleanedUp, this.ewhCleanup, "ProcessCleanQueue", "Clean Queue waiting for DB records to be processed", true))
                    {
                        continue;
                    }

                    unitOfWork = repository.GetNewUnitOfWork();
                    
                    if (this.pauseThread)
                    {
                        this.ewh.WaitOne();
                    }

                    // A new cleanupDict is created for each pass; it holds whatever
                    // ProcessCleanQueueLoop records for the records returned here.
                    var fileImportRecordsList = this.bus.FileImportRecordsReadyForCleanUp(ref unitOfWork).ToList();
                    this.cleanupDict = new ConcurrentDictionary<int, bool>();

                    // As in the tag loop, zero means sequential processing and any other value
                    // caps the parallel workers, with each worker honouring the pause flag.
                    if (this.MaxParallelThreadsPerTask != 0)
                    {
                        Parallel.ForEach(
                            fileImportRecordsList,
                            new ParallelOptions { MaxDegreeOfParallelism = this.MaxParallelThreadsPerTask }, (imp, LoopState) =>
                                {
                                    if (this.pauseThread)
                                    {
                                        this.ewh.WaitOne();
                                    }

                                    this.ProcessCleanQueueLoop(imp);
                                });
                    }
                    else
                    {
                        foreach (var imp in fileImportRecordsList)
                        {
                            if (this.pauseThread)
                            {
                                this.ewh.WaitOne();
                            }

                            this.ProcessCleanQueueLoop(imp);
                        }
                    }

                    // Enque Clean list for DB update
                    if (this.cleanupDict != null && this.cleanupDict.Count > 0)
                    {
                        try
                        {
                            this.cleanLoopStatus = LoopStatusEnum.DBOperationPending;
                            var cleanupObj = new MultiThreadObjectChangesTransfer(
                                    FileImportDBOperationEnum.FileCleanedUp,
                                    this.cleanupDict, 
                                    (int)FileImportDBOperationEnum.FileCleanedUp);

                            // cleanupDict is cleared before the enqueue; the transfer object still
                            // holds the batch, and the next pass creates a fresh map.
                            this.cleanupDict = null;
                            // As in the index loop, the event is reset before the enqueue so that
                            // the next pass waits for the DB side to process this batch.
                            this.ewhCleanup.Reset();
                            this.fileImportChanges.Enqueue(cleanupObj);
                            // Call DB Operation
                            this.CallProcessDBChangesAsync();
                        }
                        catch (Exception ex)
                        {
                            this.cleanLoopStatus = LoopStatusEnum.Running;
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessCleanQueue", "Enqueue " + ex.ToString(), LogLevels.Diagnostic);
                        }
                    }
                    else
                    {
                        if (LantenoLoggingCore.SendToDebugView)
                        {
                            LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessCleanQueue", "Ended Clean Queue", LogLevels.Diagnostic);
                        }

                        // The first empty pass sets RepeatOnceMore and the second sets Exit, after
                        // which the thread sleeps on cleanQueueThreadwh.
                        if (this.cleanLoopStatus == LoopStatusEnum.RepeatOnceMore)
                        {
                            this.cleanLoopStatus = LoopStatusEnum.Exit;
                        }
                        else
                        {
                            this.cleanLoopStatus = LoopStatusEnum.RepeatOnceMore;
                        }

                        if (this.pauseThread)
                        {
                            this.ewh.WaitOne();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged here; unlike the index loop, this loop restores no
                    // status counts.
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "ProcessCleanQueue", "ProcessCleanQueue Error: " + ex.ToString(), LogLevels.Diagnostic);
                }
                finally
                {
                    // The unit of work opened by this pass is disposed even after an error, and it
                    // is set to null so a later pass that skips via continue does not dispose it
                    // again.
                    if (unitOfWork != null)
                    {
                        unitOfWork.Dispose();
                        unitOfWork = null;
                    }
                }
            }
        }
    }
}
