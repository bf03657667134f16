/*
 * Compares the file rows built from the supplied tuples against the live FileLink records, and
 * queues the differences in FileImport as new (state 1), changed (state 2) or deleted (state 3). A
 * static flag, set under a lock, lets only one run proceed at a time. A run rebuilds the
 * FileForAnalysis work table, drops pairs that match on every attribute, and sets aside rows on
 * drives that cannot be reached. It then runs a fixed series of pairing UPDATEs, each followed by
 * DeleteMatchedRecords so the next, looser rule sees only unclaimed rows. Finally it classifies
 * the leftovers, flags older FileImport rows, inserts the new ones and advances the status
 * counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;
using System.IO;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Utils.LoggingCore;
using System.Data;
using System.Collections.Concurrent;

namespace Lanteno.Rummage.Business
{
    /// <summary>
    /// Analyse files for chnages after a complete scan.
    /// </summary>
    public static class AnalyseFilesForChangesLogic
    {
        /// <summary>
        /// Shared by every caller in the process because the class is static. It is true from the
        /// moment a run claims it under isProcessingLock until that run's finally block clears it.
        /// </summary>
        private static bool isProcessing = false;
        /// <summary>
        /// Private object used only to make the read and the set of isProcessing a single step.
        /// Without it, two callers arriving together could both see false and both start rebuilding
        /// the same work table.
        /// </summary>
        private static readonly object isProcessingLock = new object();
        #region Public Methods
        /// <summary>
        /// Returns true once the FileImport insert has run. Returns false when the FileLink count
        /// is null, unparseable or zero; nothing is cleared or written then. Returns true when
        /// another run is in progress and this call is skipped, so true alone does not mean work
        /// was done. Exceptions from the factory or any query are not caught here; they reach the
        /// caller after the flag is reset.
        /// </summary>
        public static bool AnalyiseFilesToWorkOutChanges(IUnitOfWork uow, DateTime batchStartDateTime, IRummageRepository repo, IBusinessUnitFactory businessUnitFactory, ConcurrentBag<Tuple<string, string, string, DateTime, DateTime, long , string>> filesToProcess)
        {
            // The flag is read and set under one lock, so only one of two calls at once runs.
            bool alreadyProcessing;
            lock (isProcessingLock)
            {
                alreadyProcessing = isProcessing;
                isProcessing = true;
            }
            // Only the caller that moved the flag from false to true takes this branch. Any other
            // caller goes to the else branch, which logs and returns without reading or writing
            // any table.
            if (!alreadyProcessing)
            {
                // The try covers the whole analysis, and there is no catch. Its finally clears the
                // flag on the false return, on the true return and on an exception. A failed run
                // therefore does not leave every later call skipped.
                try
                {

                    isProcessing = true;
                    //Count File link to see if have files to process
                    string query = "SELECT count(*) FROM FileLink";

                    // Counts every FileLink row, whereas the copy into FileForAnalysis below takes
                    // only rows whose GCRecord is null. A table holding only rows with GCRecord
                    // set passes this check but adds no possibly-deleted rows.
                    Object oCount = uow.ExecuteScalar(query);
                    if (oCount != null)
                    {
                        int iCount;
                        // ToString followed by TryParse accepts whatever numeric type the provider
                        // returns for count(*). A value that does not parse leaves iCount at 0,
                        // which is handled like an empty table and ends in return false.
                        int.TryParse(oCount.ToString(), out iCount);

                        // With no FileLink rows there is nothing to compare against. The method
                        // skips the whole analysis, leaves FileForAnalysis and FileImport as they
                        // were, and returns false.
                        if (iCount > 0)
                        {

                            // Empties the work table so it holds only this run's rows. This must
                            // come before the factory call and the FileLink copy; run after them,
                            // it would wipe the rows they add.
                            uow.ExecuteNonQuery("delete from FileForAnalysis");

                            // Passes the supplied seven-part tuples and the batch start time to
                            // the factory. No statement in this method writes a row with
                            // FileIsPossiblyNew=1, yet every pairing step below looks for such
                            // rows. The possibly-new side of each comparison therefore depends on
                            // what this call adds to FileForAnalysis.
                            businessUnitFactory.CreateFileForAnalysisRecords(filesToProcess, batchStartDateTime);
                            //Build Up FileImport
                            query = @"INSERT INTO FileForAnalysis ([FullFileNameForImport], [FileNameForImport], [FileExtensionForImport], [FilePathForImport], [LastModifiedDateOfFile], [CreatedDateOfFile], [FileSize], [BatchStartDateTime], [FileChangeState], [FileContentChanged], [DriveOrFolderNotScanned], [FileNotChanged], [FilePossiblyDeleted], [FileIsPossiblyNew], [FileOldName], [FileOldExtension], [FileOldFolder], [OptimisticLockField], [CreatedDateTime], [LastModifiedDatetime], [IsProcessed], [IsCompleted], [PreviousNTFSLinkFullNameAndPath], [PreviousHashOfFile],[FileLink],[SQLQueryNumber]) SELECT FileFullPathAndNameInUCase, OriginalName, OriginalExtension, OriginalFileLocation, FileLastModifiedDate, FileCreatedDate, FileSize,@dte ,0, 0 , 0, 0, 1, 0, '', '', '',0,@dte1,@dte1,0,0,NTFSLinkFullNameAndPath,FileHash,OID,0  FROM FileLink WHERE GCRecord is null";
                            // Adds each FileLink row whose GCRecord is null as a possibly-deleted
                            // candidate with state 0, SQLQueryNumber 0 and empty old name,
                            // extension and folder. The FileLink OID goes into the FileLink
                            // column. The stored NTFSLinkFullNameAndPath and FileHash become the
                            // Previous values, and the upper-case full path fills
                            // FullFileNameForImport. @dte stamps the batch start, and @dte1, the
                            // current UTC time, fills both CreatedDateTime and
                            // LastModifiedDatetime.
                            uow.ExecuteNonQuery(query, new[] { "@dte", "@dte1" }, new object[] { batchStartDateTime, DateTime.UtcNow });

                            //Delete file that maybe duplciated on deleted an undeleted
                            query = @"DELETE FROM FileForAnalysis
                                    WHERE EXISTS (SELECT * FROM FileForAnalysis FA2
                                        WHERE ((FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1) 
                                            OR (FA2.FileIsPossiblyNew=1 AND FileForAnalysis.FilePossiblyDeleted =1))
                                        AND FileForAnalysis.OID != FA2.OID
                                        AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                      
                                        AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                                        AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                                        AND FileForAnalysis.FileSize =FA2.FileSize
                                        AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                                        AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile) 
                                        )";
                            // Removes rows where a possibly-new row and a possibly-deleted row,
                            // with different OIDs, agree on folder, name, extension, size and both
                            // dates. The condition is symmetric, so it holds for both members of
                            // the pair. A file found exactly as it was recorded is thus reported
                            // as neither new, deleted nor changed. It is also absent when
                            // FileImport rows are flagged deleted near the end, so its existing
                            // FileImport row is left alone.
                            uow.ExecuteNonQuery(query);

                            #region Paths that could not be accessed
                            //do some house keeping first to get only files accesable on error path roots
                            List<string> shouldNotAffectFiles = new List<string>();

                            // Reads, through the repository and the same unit of work, the
                            // distinct folders of the possibly-deleted rows that survived the
                            // duplicate delete. Because this runs after that delete, folders
                            // holding only unchanged files contribute no roots to check.
                            List<string> possiblyDeletedPaths = repo.GetIQuerableListOfRecords<IFileForAnalysis>(uow).Where(q => q.FilePossiblyDeleted ==true).Select(y => y.FilePathForImport).Distinct().ToList();
                            // Example: "D:\Photos\" gives "D:\". A null path gives null, and a
                            // relative path gives an empty string; neither names a drive, so
                            // neither is excluded.
                            List<string> pathRoots = possiblyDeletedPaths.Select(y => System.IO.Path.GetPathRoot(y)).Distinct().ToList();

                            // Directory.Exists returns false both for a root that is absent and
                            // for one the process cannot read, so either kind is added to the
                            // exclusion list. A root that exists is left alone. Its
                            // possibly-deleted rows go on to pairing and, if still unpaired, to
                            // state 3.
                            foreach (string driveLetter in pathRoots)
                            {
                                // A failure while testing one root is logged and the loop moves on
                                // to the next root. That root is not added to the exclusion list,
                                // so its rows are treated like rows on a reachable drive.
                                try
                                {
                                    //see if drive accesable if not add to exlusion list
                                    if (!string.IsNullOrEmpty(driveLetter) && !Directory.Exists(driveLetter))
                                    {
                                        shouldNotAffectFiles.Add(driveLetter);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The null test changes only the wording of the log entry.
                                    // Both branches log at Information level with the exception
                                    // text and then continue the loop.
                                    if (driveLetter == null)
                                    {
                                        LantenoLoggingCore.Log("AnalyiseFiles", "Drive not accesable as null", ex.ToString(), (int)LantenoLoggingCore.LantenoLoggingLevelDetails.Information);
                                    }
                                    else
                                    {
                                        LantenoLoggingCore.Log("AnalyiseFiles", "Drive not accesable " + driveLetter.ToString(), ex.ToString(), (int)LantenoLoggingCore.LantenoLoggingLevelDetails.Information);
                                    }
                                }
                            }
                            // An empty exclusion list skips the loop, so every possibly-deleted
                            // row stays available to the pairing steps.
                            if (shouldNotAffectFiles != null && shouldNotAffectFiles.Count > 0)
                            {
                                // Runs one UPDATE for each unreachable root. It must run before
                                // the pairing steps, which find old-side candidates by
                                // FilePossiblyDeleted=1. Once that flag is cleared, these rows can
                                // no longer be taken as the old side of a rename or move, and they
                                // never reach step 20 to be marked deleted.
                                foreach (string path in shouldNotAffectFiles)
                                {

                                    // SQLQueryNumber records which rule classified a row. Here it
                                    // is 19 although this step runs before rule 2, so the numbers
                                    // label rules rather than the order in which they run. A row
                                    // still at 0 at the end was classified by none of them.
                                    query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=19, IsProcessed=1,
                            FileContentChanged=0,                          
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileChangeState = 0,
                            DriveOrFolderNotScanned = 1
                            WHERE FilePossiblyDeleted =1 AND FilePathForImport LIKE @x";
                                    // The root is used as a LIKE prefix: "D:\" becomes "D:\%" and
                                    // matches every recorded folder on that drive. Affected rows get state 0
                                    // and DriveOrFolderNotScanned=1 with both possibility flags
                                    // cleared. They take no part in pairing, are not marked
                                    // deleted and are not inserted into FileImport. Rows that are
                                    // possibly new are not touched.
                                    uow.ExecuteNonQuery(query, new[] { "@x" }, new object[] { path + "%" });
                                }
                            }
                            #endregion

                            //variations of file deleted
                            //Content changed only
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=2, IsProcessed=1,
                            FileContentChanged=1,
                            FileNotChanged=0,
                            FileChangeState = 2,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                      
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                      
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                      
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                      
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))                                   
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                      
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 2 covers content changed in place. The candidate has the same
                            // folder, name, extension and created date, and an earlier
                            // last-modified date; size is not compared, and FileContentChanged
                            // becomes 1. As in every pairing step, a possibly-new row is updated
                            // only when exactly one other possibly-deleted row qualifies, so each
                            // scalar subquery returns that row's value. It takes that row's
                            // previous link, previous hash and FileLink, stores its OID in
                            // PairedRecord and gets state 2. Old name, extension and folder are
                            // not written here.
                            uow.ExecuteNonQuery(query);

                            // Deletes the possibly-deleted rows just claimed through PairedRecord.
                            // Every pairing step below is followed by this call, so each rule sees
                            // only deleted rows that no earlier rule has claimed. A claimed row
                            // left in place could be claimed again, or could raise another new
                            // row's candidate count above one.
                            DeleteMatchedRecords(uow);

                            //Name changed only
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=3, IsProcessed =1,
                            FileChangeState = 2,                           
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            [FileOldName] = (SELECT FA2.FileNameForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                  
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 3 covers a name change only. The candidate shares folder,
                            // extension, size and both dates, and FileOldName takes its name. A
                            // candidate with the same name as well would already have been removed
                            // by the duplicate delete, so a match here has a different name. For
                            // example, a recorded REPORT and a found REPORT_V2 in the same folder
                            // with equal size and dates give the new row FileOldName REPORT and
                            // SQLQueryNumber 3.
                            uow.ExecuteNonQuery(query);

                            // Rules 3 to 9 run from the strictest match to the loosest. For
                            // example, recorded files X in folder A and Y in folder B share size
                            // and dates, and Y is renamed in folder B. Rule 3 finds only Y and
                            // pairs it. Rule 9, which ignores folder, name and extension, would
                            // find both X and Y, count two, and pair neither.
                            DeleteMatchedRecords(uow);

                            //Extension changed only
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=4, IsProcessed =1,
                            FileChangeState = 2,                           
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldExtension = (SELECT FA2.FileExtensionForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                  
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 4 covers an extension change only. The candidate shares folder,
                            // name, size and both dates, and FileOldExtension takes its extension.
                            // As with rule 3, a candidate with the same extension as well was
                            // removed by the duplicate delete.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 4's claims before rule 5 allows both name and extension
                            // to differ.
                            DeleteMatchedRecords(uow);

                            //Name changed and extension changed
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=5, IsProcessed =1,
                            FileChangeState = 2,                           
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldExtension =(SELECT FA2.FileExtensionForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldName =(SELECT FA2.FileNameForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                                                     
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                  
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 5 covers a change of both name and extension within one folder.
                            // The candidate shares folder, size and both dates, and FileOldName
                            // and FileOldExtension take its values. Any candidate rule 3 or 4
                            // could see is also a candidate here. A new row that had two
                            // candidates under those rules, and still has them, therefore counts
                            // at least two here and is not paired.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 5's claims. From rule 6 onward the folder may differ.
                            DeleteMatchedRecords(uow);

                            //Folder changed only
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=6,IsProcessed =1,
                            FileChangeState = 2,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldFolder =(SELECT FA2.FilePathForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 6 covers a move to another folder. The candidate shares name,
                            // extension, size and both dates, and FileOldFolder takes its
                            // FilePathForImport. For example, a file recorded in folder A and
                            // found in folder B with the same name and metadata is paired here,
                            // and FileOldFolder holds folder A's path.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 6's claims before rule 7 also lets the name differ.
                            DeleteMatchedRecords(uow);

                            //folder and name changed
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=7, IsProcessed =1,
                            FileChangeState = 2,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldName =(SELECT FA2.FileNameForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldFolder = (SELECT FA2.FilePathForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                                                                                    
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 7 covers a move plus a rename. The candidate shares extension,
                            // size and both dates, and both FileOldName and FileOldFolder take its
                            // values.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 7's claims before rule 8.
                            DeleteMatchedRecords(uow);

                            //Extension changed and folder changed
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=8, IsProcessed =1,
                            FileChangeState = 2,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldExtension = (SELECT FA2.FileExtensionForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldFolder =(SELECT FA2.FilePathForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                        
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                                                                                    
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                                                                                   
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 8 covers a move plus an extension change. The candidate shares
                            // name, size and both dates, and both FileOldExtension and
                            // FileOldFolder take its values.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 8's claims before rule 9, the loosest of the
                            // exact-metadata rules.
                            DeleteMatchedRecords(uow);

                            //folder , name and extension changed
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=9, IsProcessed =1,
                            FileChangeState = 2,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldName =(SELECT FA2.FileNameForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldExtension=(SELECT FA2.FileExtensionForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldFolder=(SELECT FA2.FilePathForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                                                                                    
                            AND FileForAnalysis.FileSize =FA2.FileSize
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) = DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 9 matches on size and both dates alone, and writes old name,
                            // extension and folder. Its conditions are a subset of those of every
                            // rule from 3 to 8, so its candidate set contains theirs. It can only
                            // pair a row that has exactly one unclaimed same-size, same-date
                            // counterpart left anywhere in the table.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 9's claims. From here on, size is not compared, and a
                            // pair needs a strictly later last-modified date and an equal created
                            // date.
                            DeleteMatchedRecords(uow);

                            //CONTENT OVERWRITTEN (LAST MODIFIED CHANGED) WITH SAME EXTENSION AND FOLDER AND NAME CHANGED
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=10, IsProcessed=1,
                            FileContentChanged=1,
                            FileChangeState = 2,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldName = (SELECT FA2.FileNameForImport  FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                          
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 10 covers content changed and name changed. The candidate
                            // shares folder, extension and created date, has an earlier
                            // last-modified date and gives FileOldName. The comparison is strict.
                            // If the recorded file was last modified at 10:00, a found one at
                            // 10:05 qualifies; one at 10:00 or 09:55 does not, and could only have
                            // matched an exact-metadata rule.
                            uow.ExecuteNonQuery(query);
                            // Clears rule 10's claims before rule 11.
                            DeleteMatchedRecords(uow);

                            //CONTENT OVERWRITTEN (LAST MODIFIED CHANGED) WITH SAME NAME AND FOLDER AND EXTENSION CHANGED
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=11, IsProcessed=1,
                            FileContentChanged=1,
                            FileChangeState = 2,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldExtension = (SELECT FA2.FileExtensionForImport  FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                          
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 11 covers content changed and extension changed. The candidate
                            // shares folder, name and created date, has an earlier last-modified
                            // date, and gives FileOldExtension.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 11's claims before rule 12.
                            DeleteMatchedRecords(uow);

                            //CONTENT OVERWRITTEN (LAST MODIFIED CHANGED) WITH SAME FOLDER AND NAME AND EXTENSION CHANGED
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=12, IsProcessed=1,
                            FileContentChanged=1,
                            FileChangeState = 2,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldName =(SELECT FA2.FileNameForImport  FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldExtension =(SELECT FA2.FileExtensionForImport  FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FilePathForImport =FA2.FilePathForImport                                                                                                                                          
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 12 covers content changed with name and extension both changed
                            // in the same folder. The candidate shares folder and created date,
                            // has an earlier last-modified date, and gives both FileOldName and
                            // FileOldExtension.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 12's claims before the content rules that allow a
                            // different folder.
                            DeleteMatchedRecords(uow);

                            //CONTENT OVERWRITTEN (LAST MODIFIED CHANGED) WITH SAME NAME AND EXTENSION AND folder CHANGED
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=13, IsProcessed=1,
                            FileContentChanged=1,
                            FileChangeState = 2,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileoldFolder =(SELECT FA2.FilePathForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 13 covers content changed and folder changed. The candidate
                            // shares name, extension and created date, has an earlier
                            // last-modified date, and gives the old folder.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 13's claims before rule 14.
                            DeleteMatchedRecords(uow);

                            //CONTENT OVERWRITTEN (LAST MODIFIED CHANGED) WITH SAME EXTENSION AND folder and name CHANGED
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=14, IsProcessed=1,
                            FileContentChanged=1,
                            FileChangeState = 2,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldName = (SELECT FA2.FileNameForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldFolder = (SELECT FA2.FilePathForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND FileForAnalysis.FileExtensionForImport =FA2.FileExtensionForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 14 covers content changed with folder and name both changed.
                            // The candidate shares extension and created date, has an earlier
                            // last-modified date, and gives FileOldName and FileOldFolder.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 14's claims before rule 15.
                            DeleteMatchedRecords(uow);

                            //CONTENT OVERWRITTEN (LAST MODIFIED CHANGED) WITH SAME NAME AND folder and extension CHANGED
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=15, IsProcessed=1,
                            FileContentChanged=1,
                            FileChangeState = 2,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOLdExtension = (SELECT FA2.FileExtensionForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldFolder =(SELECT FA2.FilePathForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath]
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport  
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND FileForAnalysis.FileNameForImport =FA2.FileNameForImport                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 15 covers content changed with folder and extension both
                            // changed. The candidate shares name and created date, has an earlier
                            // last-modified date, and gives the old extension and FileOldFolder.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 15's claims before rule 16, the loosest rule of all.
                            DeleteMatchedRecords(uow);


                            //CONTENT OVERWRITTEN (LAST MODIFIED CHANGED) AND folder, name and extension all CHANGED
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=16, IsProcessed=1,
                            FileContentChanged=1,
                            FileChangeState = 2,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileOldExtension =(SELECT FA2.FileExtensionForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldName =(SELECT FA2.FileNameForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                            FileOldFolder =(SELECT FA2.FilePathForImport
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile)),
                             [PreviousNTFSLinkFullNameAndPath]= (SELECT [PreviousNTFSLinkFullNameAndPath] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            , 
                            [PreviousHashOfFile]=(SELECT [PreviousHashOfFile] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            [FileLink]=(SELECT [FileLink] FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            ,
                            PairedRecord =(SELECT OID
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))
                            WHERE (SELECT COUNT(*)
                            FROM FileForAnalysis FA2
                            WHERE FileForAnalysis.FileIsPossiblyNew=1 AND FA2.FilePossiblyDeleted =1
                            AND FileForAnalysis.OID != FA2.OID                            
                            AND DateTime(FileForAnalysis.LastModifiedDateOfFile) > DateTime(FA2.LastModifiedDateOfFile)
                            AND DateTime(FileForAnalysis.CreatedDateOfFile) = DateTime(FA2.CreatedDateOfFile))=1";
                            // Rule 16 needs only an equal created date and an earlier
                            // last-modified date, and writes old name, extension and folder. Its
                            // candidate set contains that of every content rule before it. It
                            // pairs a new row only when exactly one unclaimed possibly-deleted row
                            // anywhere in the table has the same created date and an older
                            // modification.
                            uow.ExecuteNonQuery(query);

                            // Clears rule 16's claims, the last ones the pairing rules make.
                            DeleteMatchedRecords(uow);

                            //CLEAR UP NEWERS FILES
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=17, IsProcessed=1,
                            FileContentChanged=0,
                            FileChangeState = 0,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0                                                    
                            WHERE FileIsPossiblyNew =1 AND EXISTS (SELECT * FROM FileForAnalysis FA2 WHERE FA2.PairedRecord = FileForAnalysis.OID AND FA2.IsProcessed=1)";
                            // Takes any row still possibly new whose OID appears in the
                            // PairedRecord of a processed row, sets it to state 0 and clears its
                            // flags. The DeleteMatchedRecords call that follows then deletes it,
                            // since its OID is in PairedRecord. Such a row reaches neither step 18
                            // nor FileImport.
                            uow.ExecuteNonQuery(query);

                            DeleteMatchedRecords(uow);

                            //CLEAR UP ALL THE REST OF THE NEW FILES IN FolderImport First
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=18, IsProcessed=1,
                            FileContentChanged=0,
                            FileChangeState = 1,
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0                                      
                            WHERE FileIsPossiblyNew =1";
                            // Every row still possibly new found no rule with exactly one
                            // candidate, so it becomes state 1. Rows paired earlier already have
                            // FileIsPossiblyNew=0 and keep state 2. For example, a found file
                            // whose created date matches no recorded file ends up here.
                            uow.ExecuteNonQuery(query);

                            DeleteMatchedRecords(uow);
                            //CLEAR UP ALL THE REST OF THE DELETED FILES IN FolderImport First
                            query = @"UPDATE FileForAnalysis
                            SET [SQLQueryNumber]=20, IsProcessed=1,
                            FileContentChanged=0,                          
                            FileNotChanged=0,
                            FilePossiblyDeleted=0,
                            FileIsPossiblyNew=0,
                            FileChangeState = 3                   
                            WHERE FilePossiblyDeleted =1";
                            // Every row still possibly deleted was neither identical to, nor the
                            // single candidate for, any found file, so it becomes state 3. Rows on
                            // unreachable roots had the flag cleared by step 19 and stay at state
                            // 0. After this step, each row these steps handled holds 0, 1, 2 or 3.
                            uow.ExecuteNonQuery(query);

                            //Now build up actual FIle import
                            //Deleted files
                            query = @"select Count(*) from FileForAnalysis                                            
                            WHERE FileChangeState = 3";

                            // The state 3 (deleted) count goes into iDeletedCount. A null or
                            // unparseable result leaves the count at 0, so the matching counter is
                            // simply not advanced.
                            object o = uow.ExecuteScalar(query);


                            // These three counts are read after classification and before
                            // FileImport is touched. They feed only the status counters at the end
                            // and take no part in the FileImport statements.
                            int iDeletedCount = 0;
                            if (o != null)
                            {

                                int.TryParse(o.ToString(), out iDeletedCount);
                            }

                            //New files
                            query = @"SELECT Count(*) from FileForAnalysis                                            
                            WHERE FileChangeState = 1";

                            // Counts state 1 rows, the files for which no recorded counterpart was
                            // found.
                            o = uow.ExecuteScalar(query);


                            int iNewCount = 0;
                            if (o != null)
                            {

                                int.TryParse(o.ToString(), out iNewCount);
                            }

                            query = @"SELECT Count(*) from FileForAnalysis                                            
                            WHERE FileChangeState = 2";

                            // Counts state 2 rows. Rules 2 to 16 all set state 2, so this single
                            // total covers renames, moves, extension changes and content changes;
                            // in each row, FileContentChanged tells the content cases apart.
                            o = uow.ExecuteScalar(query);


                            int iUpdatedCount = 0;
                            if (o != null)
                            {

                                int.TryParse(o.ToString(), out iUpdatedCount);
                            }

                            //Remove found link files that are already proeprly logged.

                            query = @"UPDATE FileImport 
                                    SET IsDeletedLANTENO = 1
                                    WHERE IsDeletedLANTENO = 0
                                    AND EXISTS (SELECT * FROM FileForAnalysis
                                                WHERE FileImport.FullFileNameForImport = FileForAnalysis.FullFileNameForImport)
                                    ";
                            // Flags as deleted every FileImport row that is not already flagged
                            // and whose full name appears anywhere in FileForAnalysis. This
                            // applies whatever the row's state, including state 0 rows from drives
                            // that were not scanned. It must run before the insert below. Run
                            // afterwards, it would also flag the fresh rows just written, which
                            // carry the same names and IsDeletedLANTENO=0.
                            uow.ExecuteNonQuery(query);
                            //Now perform actual import of files
                            query = @"INSERT INTO FileImport (
                            [CreatedDateTime],
                            [LastModifiedDateTime],                            
                            [FullFileNameForImport],
                            [FileExtensionForImport],
                            [FileNameForImport],
                            [CreatedDateOfFile],
                            [LastModifiedDateOfFile],
                            [FileSize],
                            [FilePathForImport],
                            [BatchStartDateTime],
                            [PreviousHashOfFile],
                            [PreviousNTFSLinkFullNameAndPath],
                            [NTFSLinkFullNameAndPath],
                            [FileContentChanged],
                            [FileOldExtension],
                            [FileOldFolder],
                            [FileOldName],
                            [FileChangeState],
                            [FileLink],
                            [FailureCount],                           
                            [IsCompleted],
                            [IsDeletedLANTENO],
                            [CreatedNTFSLink]
                        )                         
                        SELECT 
                            @dte,
                            @dte,                            
                            [FullFileNameForImport],
                            [FileExtensionForImport],
                            [FileNameForImport],
                            [CreatedDateOfFile],
                            [LastModifiedDateOfFile],
                            [FileSize],
                            [FilePathForImport],
                            [BatchStartDateTime],
                            [PreviousHashOfFile],
                            [PreviousNTFSLinkFullNameAndPath],
                            [PreviousNTFSLinkFullNameAndPath],
                            [FileContentChanged],
                            [FileOldExtension],
                            [FileOldFolder],
                            [FileOldName],    
                            [FileChangeState],
                            [FileLink],
                            0,                            
                            0,
                            0,
                            0     
                        FROM FileForAnalysis
                        WHERE [FileChangeState] >0";
                            // Only states 1, 2 and 3 are queued; rows left at state 0 are not
                            // written. NTFSLinkFullNameAndPath is filled from
                            // PreviousNTFSLinkFullNameAndPath, so both columns start with the same
                            // value. FailureCount, IsCompleted, IsDeletedLANTENO and
                            // CreatedNTFSLink all start at 0. @dte is the time of this insert, not
                            // the batch start; BatchStartDateTime is carried over separately.
                            uow.ExecuteNonQuery(query, new[] { "@dte" }, new object[] { DateTime.UtcNow });

                            // Runs after the FileImport insert, so counters advance only once the
                            // rows they count are queued. Without a status manager, the rows are
                            // still written and the method still returns true.
                            if (businessUnitFactory.StatusManager != null)
                            {

                                // Makes one call for each state 1 row. A count of 3 calls
                                // IncrementAllTotalsWithNewFile three times, and a count of 0
                                // makes no call.
                                for (int i = 0; i < iNewCount; i++)
                                {
                                    businessUnitFactory.StatusManager.IncrementAllTotalsWithNewFile();
                                }

                                // Makes one call for each state 2 row, treating renames, moves and
                                // content changes alike.
                                for (int i = 0; i < iUpdatedCount; i++)
                                {
                                    businessUnitFactory.StatusManager.IncrementAllTotalsWithModifiedFile();
                                }

                                for (int i = 0; i < iDeletedCount; i++)
                                {
                                    // Called once for each state 3 row, using the count held in
                                    // iDeletedCount.
                                    businessUnitFactory.StatusManager.IncrementTotalFilesToDelete(true);
                                }
                            }
                            // Reached only after the full sequence of statements has run. No
                            // earlier point inside the analysis returns true.
                            return true;
                        }
                    }
                    // Reached when the FileLink count was null, unparseable or zero. In that case
                    // FileForAnalysis was not cleared and nothing was written.
                    return false;
                }
                finally
                {
                    // Runs on every exit from the try block, so the next call can claim the flag.
                    // It is cleared here even when the run ended in an exception.
                    isProcessing = false;
                }
            }
            else
            {

                // Logs at Information level. No table is read or written on this path.
                LantenoLoggingCore.Log("AnalyseFilesForChangesLogic", "AnalyiseFilesToWorkOutChanges", "Already running, skipped.",
                (int)LantenoLoggingCore.LantenoLoggingLevelDetails.Information);
                // Returns the same value as a completed run, so the result alone does not show
                // whether this call did any work.
                return true;
            }

        }

        /// <summary>
        /// Deletes every row whose OID appears in any row's PairedRecord. PairedRecord values stay
        /// set on the paired rows, so each call covers all claims made so far, not only those of
        /// the step just run. A call made after a step that claimed nothing deletes no further
        /// rows.
        /// </summary>
        private static void DeleteMatchedRecords(IUnitOfWork uow)
        {
            // The paired new row keeps its PairedRecord after its partner is deleted, so the value
            // can name an OID no longer in the table. The only other statement that reads
            // PairedRecord is step 17's EXISTS test.
            string query = @"DELETE FROM FileForAnalysis                                                         
                            WHERE OID IN(SELECT PAIREDRECORD FROM FileForAnalysis where PAIREDRECORD IS NOT NULL)";
            uow.ExecuteNonQuery(query);
        }
        #endregion
    }
}
