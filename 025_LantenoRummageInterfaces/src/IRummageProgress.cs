using System;

namespace Lanteno.Rummage.Interfaces
{
    /// <summary>
    /// Keeps the counts of files waiting in each capture stage and tells the UI how indexing is going
    /// </summary>
    public interface IRummageProgress
    {
        #region Flags

        /// <summary>
        /// Is there still work left in any of the capture stages?
        /// </summary>
        bool IsIndexing { get; }

        /// <summary>
        /// Are the folders being scanned for new, changed and deleted files?
        /// </summary>
        bool IsScanningForChanges { get; set; }

        /// <summary>
        /// Did the app start with an operation left unfinished from last time?
        /// </summary>
        bool IsResuming { get; }

        /// <summary>
        /// How long this indexing session has run so far
        /// </summary>
        TimeSpan SessionTimeSpentIndexingSoFar { get; }

        #endregion

        #region Counts

        /// <summary>
        /// Number of folders scanned in this session
        /// </summary>
        int FoldersScanned { get; }

        /// <summary>
        /// Files still to be deleted
        /// </summary>
        int RemainingFilesToDelete { get; }

        /// <summary>
        /// Files queued for deleting in this session
        /// </summary>
        int TotalSessionFilesToDelete { get; }

        /// <summary>
        /// Files still to have their contents put into the text index
        /// </summary>
        int RemainingFilesToIndexWithLucene { get; }

        /// <summary>
        /// Files queued for the text index in this session
        /// </summary>
        int TotalSessionFilesToIndexWithLucene { get; }

        /// <summary>
        /// All the stage totals of this session added together
        /// </summary>
        int TotalOfAllActionsInSession { get; }

        /// <summary>
        /// All the remaining stage counts added together
        /// </summary>
        int RemainingTotalNumberOfItemsToProcess { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Work out again whether we are indexing, scanning or resuming, and raise the progress events
        /// </summary>
        /// <param name="appStartup">true when called as the app starts, so an unfinished operation counts as resuming</param>
        void RefreshStatus(bool appStartup = false);

        /// <summary>
        /// Read all the counts back from the FileImport table
        /// </summary>
        void UpdateProgressTotalsFromDB();

        /// <summary>
        /// Count files that failed before as waiting again, so they are retried
        /// </summary>
        void ResetCheckForFailures();

        /// <summary>
        /// One file has been hashed
        /// </summary>
        void DecrementFilesToHash();

        /// <summary>
        /// A number of files have been deleted
        /// </summary>
        /// <param name="numberDone">How many</param>
        void DecrementFilesToDelete(int numberDone);

        /// <summary>
        /// One file has been cleaned up
        /// </summary>
        void DecrementFilesToCleanUp();

        /// <summary>
        /// A number of files have been cleaned up
        /// </summary>
        /// <param name="numberDone">How many</param>
        void DecrementFilesToCleanUp(int numberDone);

        /// <summary>
        /// One file has had its contents put into the text index
        /// </summary>
        void DecrementFilesToIndexWithLucene();

        /// <summary>
        /// One file has been tagged
        /// </summary>
        void DecrementFilesToBasicIndex();

        /// <summary>
        /// A number of files have been tagged
        /// </summary>
        /// <param name="numberDone">How many</param>
        void DecrementFilesToBasicIndex(int numberDone);

        /// <summary>
        /// One file has had its file link made
        /// </summary>
        void DecrementFilesToCreateFileLinks();

        /// <summary>
        /// A number of files have had their file links made
        /// </summary>
        /// <param name="numberDone">How many</param>
        void DecrementFilesToCreateFileLinks(int numberDone);

        /// <summary>
        /// A number of files have had their related tags made
        /// </summary>
        /// <param name="numberDone">How many</param>
        void DecrementFilesToRelatedTags(int numberDone);

        /// <summary>
        /// One more file is waiting for the text index
        /// </summary>
        /// <param name="alsoIncSessionTotal">Also count it in the session total</param>
        void IncrementTotalFilesToIndexWithLucene(bool alsoIncSessionTotal = true);

        /// <summary>
        /// One more file is waiting to be deleted
        /// </summary>
        /// <param name="alsoIncSessionTotal">Also count it in the session total</param>
        void IncrementTotalFilesToDelete(bool alsoIncSessionTotal = true);

        /// <summary>
        /// A new file was found: it waits in every stage
        /// </summary>
        void IncrementAllTotalsWithNewFile();

        /// <summary>
        /// A changed file was found: it waits in every stage
        /// </summary>
        void IncrementAllTotalsWithModifiedFile();

        /// <summary>
        /// Count one more folder scanned
        /// </summary>
        void IncrementFoldersScanned();

        /// <summary>
        /// Start counting the folders scanned from nought
        /// </summary>
        void ResetFoldersScanned();

        #endregion

        #region Events

        /// <summary>
        /// Raised whenever a count or flag changes
        /// </summary>
        event IndexingProgressChangedEventHandler IndexingProgressChanged;

        /// <summary>
        /// Raised when the remaining work drops to none
        /// </summary>
        event IndexingCompleteEventHandler IndexingComplete;

        #endregion
    }
}
