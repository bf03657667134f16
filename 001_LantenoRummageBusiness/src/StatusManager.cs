/*
 * Keeps running counts of the per-file work an indexing pipeline still has to do and raises events
 * so listeners can show progress. The stages counted are hashing, deleting, clean-up, content
 * indexing, basic indexing, compressing, NTFS links, file links and related tags, plus a
 * folder-scan counter. The constructor first loads the counts from the FileImport table, then
 * resolves the settings, then calls RefreshStatus to detect a resumed run and bring the settings'
 * major and minor operation in line with the counts. Workers then call the Increment and Decrement
 * methods. Each change goes through RaiseProgressChanged, which recomputes isIndexing from the sum
 * of remaining counts, fires IndexingComplete when that sum drops to zero, and then fires
 * IndexingProgressChanged.
 */
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.LoggingCore;
using Unity;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Lanteno.Rummage.Business
{
  /// <summary>
  /// One instance holds all progress state behind IRummageProgress. Both events are raised while
  /// lock_RefreshStatus is held, so handlers run inside that lock. Because C# locks are reentrant,
  /// a handler can call back into this class on the same thread.
  /// </summary>
  public class StatusManager : IRummageProgress
  {
    #region Constructor

    /// <summary>
    /// The container must be able to resolve IRummageRepository and IFileIndexAndCaptureSettings.
    /// Any exception from the first database load is not caught here, so construction fails with
    /// it.
    /// </summary>
    public StatusManager(IUnityContainer cont)
    {
      container = cont;

      // Runs first so that RemainingTotalNumberOfItemsToProcess already reflects the database when
      // RefreshStatus reads it. Otherwise the first refresh would see all zeros and report nothing
      // to do.
      UpdateProgressTotalsFromDB();
      // Must be assigned before RefreshStatus, which reads and writes the settings' current
      // operations.
      settings = container.Resolve<IFileIndexAndCaptureSettings>();
      // The startup flag lets RefreshStatus mark the run as resuming if the stored settings show
      // unfinished work.
      RefreshStatus(true);
    }

    #endregion Constructor

    #region Fields

    private IUnityContainer container;
    private IFileIndexAndCaptureSettings settings;
    private bool inconsistencyDetected;
    private bool isIndexing;
    private bool isScanningForChanges;
    private bool isResuming;
    /// <summary>
    /// Changed only through Interlocked calls, so concurrent scanners can bump it without a lock.
    /// </summary>
    private int foldersScanned;
    /// <summary>
    /// Each remainingFilesTo* field counts down as work finishes. Each matching
    /// totalSessionFilesTo* field only grows through increments or is overwritten by a database
    /// load, giving a stable base for progress fractions.
    /// </summary>
    private int remainingFilesToHash;
    private int remainingFilesToDelete;
    private int totalSessionFilesToHash;
    private int totalSessionFilesToDelete;
    private int remainingFilesToCleanUp;
    private int totalSessionFilesToCleanUp;
    private int remainingFilesToIndexWithLucene;
    private int totalSessionFilesToIndexWithLucene;
    private int remainingFilesToBasicIndex;
    private int totalSessionFilesToBasicIndex;
    /// <summary>
    /// Neither compress counter is touched by UpdateProgressTotalsFromDB. They change only through
    /// IncrementTotalFilesToCompress and DecrementFilesToCompress.
    /// </summary>
    private int remainingFilesToCompress;
    private int totalSessionFilesToCompress;
    /// <summary>
    /// Has no session total. It is set by the database load and lowered by
    /// DecrementFilesToCreateNTFSLinks, and nothing in this class increments it.
    /// </summary>
    private int remainingFilesToCreateNTFSLinks;
    private int remainingFilesToCreateFileLinks;
    private int totalSessionFilesToCreateFileLinks;
    private int remainingFilesToRelatedTagsCreate;
    private int totalSessionFilesToRelatedTagsCreate;
    /// <summary>
    /// Chooses the failure threshold used by UpdateProgressTotalsFromDB: rows with fewer than 3
    /// failures on the first load, fewer than 1 afterwards. ResetCheckForFailures clears it again.
    /// </summary>
    private bool initialLoadOfExistingTotalsDone = false;
    /// <summary>
    /// Shared by RefreshStatus and RaiseProgressChanged, so the isIndexing transition check and
    /// event raising never interleave between threads.
    /// </summary>
    private readonly object lock_RefreshStatus = new object();
    private TimeSpan sessionTimeSpentIndexingSoFar = new TimeSpan(0);
    /// <summary>
    /// Per-counter locks guard the check-then-subtract in the Decrement methods that take a lock,
    /// so two threads cannot both pass the range check and push the count below zero.
    /// </summary>
    private readonly object lock_remainingFilesToDelete = new object();
    private readonly object lock_remainingFilesToCleanUp = new object();
    private readonly object lock_remainingFilesToBasicIndex = new object();
    private readonly object lock_remainingFilesToCreateFileLinks = new object();
    private readonly object lock_remainingFilesToRelatedTagsCreate = new object();

    #endregion Fields

    #region Methods

    /// <summary>
    /// Refreshes the status, basically when we are resuming after opening the app.
    /// </summary>
    /// <param name="appStartup">if set to <c>true</c> [app startup].</param>
    public void RefreshStatus(bool appStartup = false)
    {
      // Takes the same lock as RaiseProgressChanged. The call to RaiseProgressChanged at the end
      // re-enters it on the same thread, which Monitor allows.
      lock (lock_RefreshStatus)
      {
        // Both operations are read once up front. The switch below uses these snapshots even if
        // the settings are changed further down.
        MajorOperation currentMajorOperation = settings.CurrentMajorOperation;
        MinorOperation currentMinorOperation = settings.CurrentMinorOperation;
        // Despite the name, this is true when the sum of remaining counts is above zero, and it
        // drives both isIndexing and the settings update below.
        bool totalTasksInThisOperation = this.RemainingTotalNumberOfItemsToProcess > 0;
        // True only during the startup call when the settings show some unfinished operation. Any
        // later refresh writes false, straight to the field and without an event.
        isResuming = appStartup && (currentMajorOperation != MajorOperation.NoAction || currentMinorOperation != MinorOperation.Done);

        if (this.IsResuming)
        {
          // Session time is the newest FileImport modification minus the last full drive scan. For
          // example, a scan finishing at 10:00 with the latest row change at 12:30 gives 2 h 30
          // min. If either time is missing, the previous value stays.
          DateTime? mostRecentAction = FileImportMostRecentAction();
          if (mostRecentAction.HasValue && settings.LastUTCDateTimeDrivesFullyScanned.HasValue)
          {
            this.SessionTimeSpentIndexingSoFar = mostRecentAction.Value - settings.LastUTCDateTimeDrivesFullyScanned.Value;
          }
        }
        // Detects the true-to-false transition of isIndexing so IndexingComplete fires once, when
        // the last remaining item is finished, and not on every refresh.
        bool wasIndexing = this.isIndexing;
        this.isIndexing = totalTasksInThisOperation;
        if (wasIndexing && !this.isIndexing)
        {
          // Copying the delegate to a local first means a handler removed on another thread
          // between the null check and the call cannot cause a null call.
          var indexingCompleteEv = this.IndexingComplete;
          if (indexingCompleteEv != null)
          {
            // Handler exceptions are swallowed so a failing subscriber cannot stop the refresh or
            // the progress event after it.
            try
            {
              indexingCompleteEv(this, new EventArgs());
            }
            catch
            {
            }
          }
        }
        // With no major operation recorded, pending work switches the settings to Indexing with
        // DoAlgorythmicPartForFiles. With nothing pending, the minor operation is set to Done,
        // written only when it differs.
        if (currentMajorOperation == MajorOperation.NoAction)
        {
          if (totalTasksInThisOperation)
          {
            settings.CurrentMajorOperation = MajorOperation.Indexing;
            settings.CurrentMinorOperation = MinorOperation.DoAlgorythmicPartForFiles;
          }
          else
          {
            if (settings.CurrentMinorOperation != MinorOperation.Done)
              settings.CurrentMinorOperation = MinorOperation.Done;
          }
        }

        // These four minor operations count as a change scan in progress. The switch only ever
        // sets the flag to true; other operations leave its current value alone.
        switch (currentMinorOperation)
        {
          case MinorOperation.Init:
          case MinorOperation.GetOSIndexNames:
          case MinorOperation.FindNewFiles:
          case MinorOperation.FindFileChanges:
            this.isScanningForChanges = true;
            break;
        }
        // Passing true skips the isIndexing recomputation, which was just done above, so only
        // IndexingProgressChanged is raised.
        RaiseProgressChanged(true);
      }
    }

    /// <summary>
    /// Returns the latest LastModifiedDateTime among rows not marked deleted, or null when the
    /// scalar is null, its text does not parse as a date, or the query throws. Exceptions are
    /// logged, not rethrown.
    /// </summary>
    private DateTime? FileImportMostRecentAction()
    {
      IRummageRepository repo = container.Resolve<IRummageRepository>();
      IUnitOfWork uow = null;
      DateTime? retVal = null;
      try
      {
        uow = repo.GetNewUnitOfWork();
        object scalar = uow.ExecuteScalar("select Max(LastModifiedDateTime) From FileImport where IsDeletedLANTENO=0");
        DateTime mostRecentAction;
        // The value goes through its string form and DateTime.TryParse, so parsing follows the
        // current culture's date format.
        if (scalar != null && DateTime.TryParse(scalar.ToString(), out mostRecentAction))
        {
          retVal = mostRecentAction;
        }
      }
      catch (Exception ex)
      {
        LantenoLoggingCore.Log("BusinessUnitFactory",
          System.Reflection.MethodInfo.GetCurrentMethod().Name,
         "Exception: " + ex.ToString(), LantenoLoggingCore.LantenoSeverity.Error);
      }
      finally
      {
        // The unit of work is disposed whether or not the query succeeded.
        if (uow != null)
        {
          uow.Dispose();
          uow = null;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Setting this raises no progress event, so listeners see a new value only on the next counter
    /// change.
    /// </summary>
    public TimeSpan SessionTimeSpentIndexingSoFar
    {
      get { return sessionTimeSpentIndexingSoFar; }
      set
      {
        if (sessionTimeSpentIndexingSoFar != value)
        {
          sessionTimeSpentIndexingSoFar = value;
        }
      }
    }

    /// <summary>
    /// Set to true by any Decrement call that finds its count too small. Nothing in this class sets
    /// it back to false.
    /// </summary>
    public bool InconsistencyDetected
    {
      get { return inconsistencyDetected; }
      set
      {
        if (inconsistencyDetected != value)
        {
          inconsistencyDetected = value;
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is indexing.
    /// </summary>
    /// <value><c>true</c> if this instance is indexing; otherwise, <c>false</c>.</value>
    public bool IsIndexing
    {
      get { return isIndexing; }
      set
      {
        if (isIndexing != value)
        {
          isIndexing = value;
          // Passing isIndexingChanged true stops RaiseProgressChanged from recomputing isIndexing
          // and overwriting the value just set. The next counter change will recompute it from the
          // remaining counts again.
          this.RaiseProgressChanged(isIndexingChanged: true);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is scanning for changes.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is scanning for changes; otherwise, <c>false</c>.
    /// </value>
    public bool IsScanningForChanges
    {
      get { return isScanningForChanges; }
      set
      {
        if (isScanningForChanges != value)
        {
          isScanningForChanges = value;
          // The progress event raised here also recomputes isIndexing from the remaining counts.
          this.RaiseProgressChanged();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether an interrupted operation is being resumed.
    /// </summary>
    public bool IsResuming
    {
      get { return isResuming; }
      set
      {
        if (isResuming != value)
        {
          isResuming = value;
          // RefreshStatus writes the field directly, so only this setter raises an event for a
          // change of this flag.
          this.RaiseProgressChanged();
        }
      }
    }

    /// <summary>
    /// Gets the folders scanned.
    /// </summary>
    /// <value>The folders scanned.</value>
    public int FoldersScanned
    {
      get { return foldersScanned; }
    }

    /// <summary>
    /// Gets the remaining files to hash.
    /// </summary>
    /// <value>The remaining files to hash.</value>
    public int RemainingFilesToHash
    {
      get { return remainingFilesToHash; }
    }

    /// <summary>
    /// Gets the remaining files to delete.
    /// </summary>
    /// <value>The remaining files to delete.</value>
    public int RemainingFilesToDelete
    {
      get { return remainingFilesToDelete; }
    }

    /// <summary>
    /// Gets the total session files to hash.
    /// </summary>
    /// <value>The total session files to hash.</value>
    public int TotalSessionFilesToHash
    {
      get { return totalSessionFilesToHash; }
    }

    /// <summary>
    /// Gets the total session files to delete.
    /// </summary>
    /// <value>
    /// The total session files to delete.
    /// </value>
    public int TotalSessionFilesToDelete
    {
      get { return totalSessionFilesToDelete; }
    }

    /// <summary>
    /// Gets the remaining files to cleans up.
    /// </summary>
    /// <value>The remaining files to cleans up.</value>
    public int RemainingFilesToCleanUp
    {
      get { return remainingFilesToCleanUp; }
    }

    /// <summary>
    /// Gets the total session files to cleans up.
    /// </summary>
    /// <value>The total session files to cleans up.</value>
    public int TotalSessionFilesToCleanUp
    {
      get { return totalSessionFilesToCleanUp; }
    }

    /// <summary>
    /// Gets the remaining files to index based on their content.
    /// </summary>
    /// <value>The remaining files to index.</value>
    public int RemainingFilesToIndexWithLucene
    {
      get { return remainingFilesToIndexWithLucene; }
    }

    /// <summary>
    /// Gets the total number of file contents indexed (index of the content of files, day 3 of indexing)
    /// </summary>
    /// <value>The total number of file contents indexed</value>
    public int TotalSessionFilesToIndexWithLucene
    {
      get { return totalSessionFilesToIndexWithLucene; }
    }

    /// <summary>
    /// Gets the remaining files to basic index.
    /// </summary>
    /// <value>
    /// The remaining files to basic index.
    /// </value>
    public int RemainingFilesToBasicIndex
    {
      get { return remainingFilesToBasicIndex; }
    }

    /// <summary>
    /// Gets the total session file to index.
    /// </summary>
    /// <value>
    /// The total session file to index.
    /// </value>
    public int TotalSessionFilesToBasicIndex
    {
      get { return totalSessionFilesToBasicIndex; }
    }

    /// <summary>
    /// Gets the files remaining to be compressed to fill the index
    /// </summary>
    /// <value>The remaining files to compress.</value>
    public int RemainingFilesToCompress
    {
      get { return remainingFilesToCompress; }
    }

    /// <summary>
    /// Gets the total session we had to compress before filing the lucene index
    /// </summary>
    /// <value>The total session we had to compress before filing the lucene index.</value>
    public int TotalSessionFilesToCompress
    {
      get { return totalSessionFilesToCompress; }
    }

    /// <summary>
    /// Files that still need to get a shortcut
    /// (files that may get updated or replaced during indexing,
    /// or are otherwise in current use)
    /// </summary>
    /// <value>
    /// The remaining files to create NTFS links.
    /// </value>
    public int RemainingFilesToCreateNTFSLinks
    {
      get { return remainingFilesToCreateNTFSLinks; }
    }

    public int RemainingFilesToCreateFileLinks
    {
      get { return remainingFilesToCreateFileLinks; }
      set { }
    }

    public int TotalSessionFilesToCreateFileLinks
    {
      get { return totalSessionFilesToCreateFileLinks; }
    }

    public int RemainingFilesToRelatedTagsCreate
    {
      get { return remainingFilesToRelatedTagsCreate; }
    }

    public int TotalSessionFilesToRelatedTagsCreate
    {
      get { return totalSessionFilesToRelatedTagsCreate; }
    }


    /// <summary>
    /// This also gets updated at times.
    /// </summary>
    public int TotalOfAllActionsInSession
    {
      // Sums the eight session totals, including compress. For example, 10 files added through
      // IncrementAllTotalsWithNewFile add 6 × 10 = 60 here.
      get
      {
        return
            this.TotalSessionFilesToBasicIndex +
            this.TotalSessionFilesToCleanUp +
            this.TotalSessionFilesToCompress +
            this.TotalSessionFilesToCreateFileLinks +
            this.TotalSessionFilesToHash +
            this.TotalSessionFilesToIndexWithLucene +
            this.TotalSessionFilesToRelatedTagsCreate +
            this.TotalSessionFilesToDelete;
      }
    }

    public int RemainingTotalNumberOfItemsToProcess
    {
      get
      {
        // This sum alone decides isIndexing. It includes NTFS links, which have no session total,
        // and leaves out remaining compress work. With hash at 2 and every other count at 0 the
        // sum is 2; two hash decrements bring it to 0 and fire IndexingComplete.
        return
            this.RemainingFilesToBasicIndex +
            this.RemainingFilesToCleanUp +
            this.RemainingFilesToCreateFileLinks +
            this.RemainingFilesToCreateNTFSLinks +
            this.RemainingFilesToHash +
            this.RemainingFilesToIndexWithLucene +
            this.RemainingFilesToRelatedTagsCreate +
            this.RemainingFilesToDelete;
      }

    }

    public void ResetFoldersScanned()
    {
      // Exchange sets the counter to zero in one atomic step, even while other threads are
      // incrementing it.
      System.Threading.Interlocked.Exchange(ref this.foldersScanned, 0);
      this.RaiseProgressChanged();
    }

    /// <summary>
    /// The check and the Interlocked decrement are separate steps with no lock. At zero nothing
    /// changes: the inconsistency flag is set, the call is logged, and no progress event is raised.
    /// </summary>
    public void DecrementFilesToHash()
    {
      if (remainingFilesToHash > 0)
      {
        System.Threading.Interlocked.Decrement(ref this.remainingFilesToHash);
        this.RaiseProgressChanged();
      }
      else
      {
        this.InconsistencyDetected = true;
        LantenoLoggingCore.Log("StatusManager",
          System.Reflection.MethodInfo.GetCurrentMethod().Name,
         "Was 0", LantenoLoggingCore.LantenoSeverity.Error);
      }
    }

    /// <summary>
    /// Subtracts a batch when the count covers it. Otherwise it flags, logs and clamps to 0, for
    /// example remaining 5 with numberDone 8 leaves 0. A progress event is raised in both cases,
    /// including when numberDone is 0.
    /// </summary>
    public void DecrementFilesToDelete(int numberDone)
    {
      bool changed = false;
      lock (lock_remainingFilesToDelete)
      {
        if (this.remainingFilesToDelete >= numberDone)
        {
          this.remainingFilesToDelete -= numberDone;
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            "DecrementFilesToDelte",
           string.Format("Was {0} number done {1}", this.remainingFilesToDelete, numberDone), LantenoLoggingCore.LantenoSeverity.Error);
          this.remainingFilesToDelete = 0;
          changed = true;
        }
      }
      // The event is raised after leaving the counter lock, so handlers never run while this
      // counter is held.
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    /// <summary>
    /// Decrements by one under the same lock as the batch version and the increment, so the count
    /// stays consistent across all three.
    /// </summary>
    public void DecrementFilesToDelete()
    {
      bool changed = false;
      lock (lock_remainingFilesToDelete)
      {
        if (this.remainingFilesToDelete > 0)
        {
          System.Threading.Interlocked.Decrement(ref this.remainingFilesToDelete);
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            System.Reflection.MethodInfo.GetCurrentMethod().Name,
           "Was 0", LantenoLoggingCore.LantenoSeverity.Error);
        }
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    /// <summary>
    /// Single-item version of the clean-up decrement. At zero it flags and logs but raises no
    /// event.
    /// </summary>
    public void DecrementFilesToCleanUp()
    {
      bool changed = false;
      lock (lock_remainingFilesToCleanUp)
      {
        if (this.remainingFilesToCleanUp > 0)
        {
          this.remainingFilesToCleanUp--;
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            System.Reflection.MethodInfo.GetCurrentMethod().Name,
           "Was 0", LantenoLoggingCore.LantenoSeverity.Error);
        }
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    /// <summary>
    /// Same clamp-to-zero rule as the batch delete: remaining 3 with numberDone 4 gives 0 plus a
    /// logged inconsistency.
    /// </summary>
    public void DecrementFilesToCleanUp(int numberDone)
    {
      bool changed = false;
      lock (lock_remainingFilesToCleanUp)
      {
        if (this.remainingFilesToCleanUp >= numberDone)
        {
          this.remainingFilesToCleanUp -= numberDone;
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            System.Reflection.MethodInfo.GetCurrentMethod().Name,
           string.Format("Was {0} number done {1}", this.remainingFilesToCleanUp, numberDone), LantenoLoggingCore.LantenoSeverity.Error);
          this.remainingFilesToCleanUp = 0;
          changed = true;
        }
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    /// <summary>
    /// Works like DecrementFilesToHash, with no lock around the check and decrement.
    /// </summary>
    public void DecrementFilesToIndexWithLucene()
    {
      if (this.remainingFilesToIndexWithLucene > 0)
      {
        System.Threading.Interlocked.Decrement(ref this.remainingFilesToIndexWithLucene);
        this.RaiseProgressChanged();
      }
      else
      {
        this.InconsistencyDetected = true;
        LantenoLoggingCore.Log("StatusManager",
          System.Reflection.MethodInfo.GetCurrentMethod().Name,
         "Was 0", LantenoLoggingCore.LantenoSeverity.Error);
      }
    }

    /// <summary>
    /// Locked single decrement. A zero count is reported rather than taken below zero.
    /// </summary>
    public void DecrementFilesToBasicIndex()
    {
      bool changed = false;
      lock (lock_remainingFilesToBasicIndex)
      {
        if (this.remainingFilesToBasicIndex > 0)
        {
          this.remainingFilesToBasicIndex--;
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            System.Reflection.MethodInfo.GetCurrentMethod().Name,
           "Was 0", LantenoLoggingCore.LantenoSeverity.Error);
        }
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    /// <summary>
    /// Batch form sharing lock_remainingFilesToBasicIndex with the single decrement and
    /// IncrementTotalFilesToBasicIndex.
    /// </summary>
    public void DecrementFilesToBasicIndex(int numberDone)
    {
      bool changed = false;
      lock (lock_remainingFilesToBasicIndex)
      {
        if (this.remainingFilesToBasicIndex >= numberDone)
        {
          this.remainingFilesToBasicIndex -= numberDone;
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            System.Reflection.MethodInfo.GetCurrentMethod().Name,
           string.Format("Was {0} number done {1}", this.remainingFilesToBasicIndex, numberDone), LantenoLoggingCore.LantenoSeverity.Error);
          this.remainingFilesToBasicIndex = 0;
          changed = true;
        }
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    /// <summary>
    /// Remaining compress work is not part of RemainingTotalNumberOfItemsToProcess, so this
    /// decrement never ends indexing by itself. It still raises a progress event.
    /// </summary>
    public void DecrementFilesToCompress()
    {
      if (this.remainingFilesToCompress > 0)
      {
        System.Threading.Interlocked.Decrement(ref this.remainingFilesToCompress);
        this.RaiseProgressChanged();
      }
      else
      {
        this.InconsistencyDetected = true;
        LantenoLoggingCore.Log("StatusManager",
          System.Reflection.MethodInfo.GetCurrentMethod().Name,
         "Was 0", LantenoLoggingCore.LantenoSeverity.Error);
      }
    }

    /// <summary>
    /// There is no matching increment here, so this count only falls from the value last loaded
    /// from the database.
    /// </summary>
    public void DecrementFilesToCreateNTFSLinks()
    {
      if (this.remainingFilesToCreateNTFSLinks > 0)
      {
        System.Threading.Interlocked.Decrement(ref this.remainingFilesToCreateNTFSLinks);
        this.RaiseProgressChanged();
      }
      else
      {
        this.InconsistencyDetected = true;
        LantenoLoggingCore.Log("StatusManager",
          System.Reflection.MethodInfo.GetCurrentMethod().Name,
         "Was 0", LantenoLoggingCore.LantenoSeverity.Error);
      }
    }

    /// <summary>
    /// Locked single decrement for file links, with the same zero handling as the other locked
    /// decrements.
    /// </summary>
    public void DecrementFilesToCreateFileLinks()
    {
      bool changed = false;
      lock (lock_remainingFilesToCreateFileLinks)
      {
        if (this.remainingFilesToCreateFileLinks > 0)
        {
          this.remainingFilesToCreateFileLinks--;
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            System.Reflection.MethodInfo.GetCurrentMethod().Name,
           "Was 0", LantenoLoggingCore.LantenoSeverity.Error);
        }
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    /// <summary>
    /// Batch form: remaining 7 with numberDone 2 gives 5; remaining 1 with numberDone 2 gives 0
    /// plus an inconsistency.
    /// </summary>
    public void DecrementFilesToCreateFileLinks(int numberDone)
    {
      bool changed = false;
      lock (lock_remainingFilesToCreateFileLinks)
      {
        if (this.remainingFilesToCreateFileLinks >= numberDone)
        {
          this.remainingFilesToCreateFileLinks -= numberDone;
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            System.Reflection.MethodInfo.GetCurrentMethod().Name,
           string.Format("Was {0} number done {1}", this.remainingFilesToCreateFileLinks, numberDone), LantenoLoggingCore.LantenoSeverity.Error);
          this.remainingFilesToCreateFileLinks = 0;
          changed = true;
        }
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    /// <summary>
    /// Related tags have only a batch decrement. The count is lowered by numberDone under its lock
    /// and clamped at zero when it would go negative.
    /// </summary>
    public void DecrementFilesToRelatedTags(int numberDone)
    {
      bool changed = false;
      lock (lock_remainingFilesToRelatedTagsCreate)
      {
        if (this.remainingFilesToRelatedTagsCreate >= numberDone)
        {
          this.remainingFilesToRelatedTagsCreate -= numberDone;
          changed = true;
        }
        else
        {
          this.InconsistencyDetected = true;
          LantenoLoggingCore.Log("StatusManager",
            System.Reflection.MethodInfo.GetCurrentMethod().Name,
           string.Format("Was {0} number done {1}",
              this.remainingFilesToRelatedTagsCreate, numberDone), LantenoLoggingCore.LantenoSeverity.Error);
          this.remainingFilesToRelatedTagsCreate = 0;
          changed = true;
        }
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    public void IncrementFoldersScanned()
    {
      // Atomic increment, so concurrent folder scanners need no extra lock.
      System.Threading.Interlocked.Increment(ref this.foldersScanned);
      this.RaiseProgressChanged();
    }

    /// <summary>
    /// With alsoIncSessionTotal false only the remaining count grows, so the session total and any
    /// progress fraction built on it stay unchanged.
    /// </summary>
    public void IncrementTotalFilesToHash(bool alsoIncSessionTotal = true)
    {
      System.Threading.Interlocked.Increment(ref this.remainingFilesToHash);
      if (alsoIncSessionTotal)
      {
        System.Threading.Interlocked.Increment(ref this.totalSessionFilesToHash);
      }
      this.RaiseProgressChanged();
    }

    public void IncrementTotalFilesToDelete(bool alsoIncSessionTotal = true)
    {
      lock (lock_remainingFilesToDelete)
      {
        // The increment takes the counter's lock so it cannot land between the check and the
        // subtraction in a locked decrement.
        System.Threading.Interlocked.Increment(ref this.remainingFilesToDelete);
      }
      if (alsoIncSessionTotal)
      {
        System.Threading.Interlocked.Increment(ref this.totalSessionFilesToDelete);
      }
      this.RaiseProgressChanged();
    }

    public void IncrementTotalFilesToCleanUp(bool alsoIncSessionTotal = true)
    {
      bool changed = false;
      lock (lock_remainingFilesToCleanUp)
      {
        // A plain increment is enough because it happens inside the counter's lock. The session
        // total is updated inside the lock too.
        this.remainingFilesToCleanUp++;
        if (alsoIncSessionTotal)
        {
          System.Threading.Interlocked.Increment(ref this.totalSessionFilesToCleanUp);
        }
        changed = true;
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }

    public void IncrementTotalFilesToIndexWithLucene(bool alsoIncSessionTotal = true)
    {
      // No lock here, matching the unlocked DecrementFilesToIndexWithLucene.
      System.Threading.Interlocked.Increment(ref this.remainingFilesToIndexWithLucene);
      if (alsoIncSessionTotal)
      {
        System.Threading.Interlocked.Increment(ref this.totalSessionFilesToIndexWithLucene);
      }
      this.RaiseProgressChanged();
    }

    public void IncrementTotalFilesToBasicIndex(bool alsoIncSessionTotal = true)
    {
      // Locked like the other basic-index updates. The session total is raised outside the lock.
      lock (lock_remainingFilesToBasicIndex)
      {
        System.Threading.Interlocked.Increment(ref this.remainingFilesToBasicIndex);
      }
      if (alsoIncSessionTotal)
      {
        System.Threading.Interlocked.Increment(ref this.totalSessionFilesToBasicIndex);
      }
      this.RaiseProgressChanged();
    }

    public void IncrementTotalFilesToCompress(bool alsoIncSessionTotal = true)
    {
      // Changes a count that RemainingTotalNumberOfItemsToProcess does not include, so this does
      // not start indexing on its own.
      System.Threading.Interlocked.Increment(ref this.remainingFilesToCompress);
      if (alsoIncSessionTotal)
      {
        System.Threading.Interlocked.Increment(ref this.totalSessionFilesToCompress);
      }
      this.RaiseProgressChanged();
    }

    public void IncrementTotalFilesToCreateFileLinks(bool alsoIncSessionTotal = true)
    {
      lock (lock_remainingFilesToCreateFileLinks)
      {
        // Taken under lock_remainingFilesToCreateFileLinks so it cannot race with the locked batch
        // decrement.
        System.Threading.Interlocked.Increment(ref this.remainingFilesToCreateFileLinks);
      }
      if (alsoIncSessionTotal)
      {
        System.Threading.Interlocked.Increment(ref this.totalSessionFilesToCreateFileLinks);
      }
      this.RaiseProgressChanged();
    }

    public void IncrementTotalFilesToRelatedTags(bool alsoIncSessionTotal = true)
    {
      bool changed = false;
      lock (lock_remainingFilesToRelatedTagsCreate)
      {
        // Both the remaining count and, when requested, the session total change inside the lock.
        this.remainingFilesToRelatedTagsCreate++;
        if (alsoIncSessionTotal)
        {
          System.Threading.Interlocked.Increment(ref this.totalSessionFilesToRelatedTagsCreate);
        }
        changed = true;
      }
      if (changed)
      {
        this.RaiseProgressChanged();
      }
    }


    /// <summary>
    /// Adds one to six remaining counts and their session totals: basic index, clean-up, file
    /// links, hash, content index and related tags. Delete, compress and NTFS links are not
    /// touched. Each step raises its own progress event, so listeners see six events per call.
    /// </summary>
    public void IncrementAllTotalsWithModifiedFile()
    {
      this.IncrementTotalFilesToBasicIndex();
      this.IncrementTotalFilesToCleanUp();
      this.IncrementTotalFilesToCreateFileLinks();
      this.IncrementTotalFilesToHash();
      this.IncrementTotalFilesToIndexWithLucene();
      this.IncrementTotalFilesToRelatedTags();
    }

    /// <summary>
    /// Makes the same six increments in the same order as IncrementAllTotalsWithModifiedFile.
    /// </summary>
    public void IncrementAllTotalsWithNewFile()
    {
      this.IncrementTotalFilesToBasicIndex();
      this.IncrementTotalFilesToCleanUp();
      this.IncrementTotalFilesToCreateFileLinks();
      this.IncrementTotalFilesToHash();
      this.IncrementTotalFilesToIndexWithLucene();
      this.IncrementTotalFilesToRelatedTags();
    }


    /// <summary>
    /// After this call, the next UpdateProgressTotalsFromDB counts rows with up to 2 failures again
    /// instead of only rows with none.
    /// </summary>
    public void ResetCheckForFailures()
    {
      initialLoadOfExistingTotalsDone = false;
    }

    /// <summary>
    /// Overwrites every counter except compress and folders scanned with counts from FileImport.
    /// Rows that are completed or marked deleted are never counted. It runs without
    /// lock_RefreshStatus and raises no progress event; callers that want listeners updated must
    /// follow it with RefreshStatus or another change. Query exceptions propagate after the unit of
    /// work is disposed.
    /// </summary>
    public void UpdateProgressTotalsFromDB()
    {
      IRummageRepository repo = container.Resolve<IRummageRepository>();
      IUnitOfWork uow = null;
      try
      {
        uow = repo.GetNewUnitOfWork();
        int rowCount;

        // On the first load a row with FailureCount 2, not completed and not deleted, is counted.
        // On later loads it counts only if CreatedRequiredSupportingRecords is null or
        // FileChangeState is 3, because 2 is not below 1.
        if (!initialLoadOfExistingTotalsDone)
        {
          // If the scalar's text does not parse as an int, TryParse leaves rowCount at 0, so a bad
          // result reads as no work.
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
          "Where (FailureCount < 3 OR CreatedRequiredSupportingRecords is null OR FileChangeState = 3"
          + ") AND IsCompleted = 0 AND IsDeletedLANTENO=0").ToString(), out rowCount);
        }
        else
        {
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
            "Where (FailureCount < 1 OR CreatedRequiredSupportingRecords is null OR FileChangeState = 3"
            + ") AND IsCompleted = 0 AND IsDeletedLANTENO=0").ToString(), out rowCount);
        }
        // Six session totals receive the same count, so every stage starts from the same base
        // number of files.
        System.Threading.Interlocked.Exchange(ref this.totalSessionFilesToHash, rowCount);
        System.Threading.Interlocked.Exchange(ref this.totalSessionFilesToCreateFileLinks, rowCount);
        System.Threading.Interlocked.Exchange(ref this.totalSessionFilesToIndexWithLucene, rowCount);
        System.Threading.Interlocked.Exchange(ref this.totalSessionFilesToBasicIndex, rowCount);
        System.Threading.Interlocked.Exchange(ref this.totalSessionFilesToRelatedTagsCreate, rowCount);
        System.Threading.Interlocked.Exchange(ref this.totalSessionFilesToCleanUp, rowCount);

        // Rows with FileChangeState 3 make up the delete total, and the remaining deletes below
        // use the same filter. That condition has no failure threshold, so it is the same on every
        // load.
        int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
            "Where IsCompleted = 0 AND IsDeletedLANTENO=0 AND FileChangeState="
            + " 3 ").ToString(), out rowCount);
        System.Threading.Interlocked.Exchange(ref this.totalSessionFilesToDelete, rowCount);

        if (!initialLoadOfExistingTotalsDone)
        {
          // Remaining hashes are rows without HashOfFile, excluding FileChangeState 3 rows, which
          // are counted as deletes instead.
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport "
            + "where IsCompleted = 0 AND HashOfFile is null AND FailureCount<3 AND IsDeletedLANTENO=0"
            + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        else
        {
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport "
            + "where IsCompleted = 0 AND HashOfFile is null AND FailureCount<1 AND IsDeletedLANTENO=0"
            + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        System.Threading.Interlocked.Exchange(ref this.remainingFilesToHash, rowCount);

        int.TryParse(uow.ExecuteScalar("select count(*) from FileImport where FileChangeState = 3"
          + " AND IsCompleted = 0 AND IsDeletedLANTENO=0").ToString(), out rowCount);
        System.Threading.Interlocked.Exchange(ref this.remainingFilesToDelete, rowCount);

        if (!initialLoadOfExistingTotalsDone)
        {
          // NTFS links are counted only for rows with FileChangeState 1 and no CreatedNTFSLink, so
          // rows in other change states never count here.
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
             "where (CreatedNTFSLink is null AND FileChangeState = 1)" +
             " AND  FailureCount<3 AND IsCompleted = 0 AND IsDeletedLANTENO=0 AND FileChangeState != 3"
            ).ToString(), out rowCount);
        }
        else
        {
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
             "where (CreatedNTFSLink is null AND FileChangeState = 1) " +
             " AND FailureCount<1 AND IsCompleted = 0 AND IsDeletedLANTENO=0 AND FileChangeState != 3"
            ).ToString(), out rowCount);
        }
        System.Threading.Interlocked.Exchange(ref this.remainingFilesToCreateNTFSLinks, rowCount);

        if (!initialLoadOfExistingTotalsDone)
        {
          // Rows without a FileLink drive the remaining file-link count.
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
             "where FileLink is null AND FailureCount<3 AND IsCompleted = 0 AND IsDeletedLANTENO=0"
             + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        else
        {
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
           "where FileLink is null AND FailureCount<1 AND IsCompleted = 0 AND IsDeletedLANTENO=0"
           + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        System.Threading.Interlocked.Exchange(ref this.remainingFilesToCreateFileLinks, rowCount);

        if (!initialLoadOfExistingTotalsDone)
        {
          // Rows without StoredInContentsInIndex drive the remaining content-index count.
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
             "where StoredInContentsInIndex is null "
            + " AND FailureCount<3 AND IsCompleted = 0 AND IsDeletedLANTENO=0"
            + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        else
        {
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
               "where StoredInContentsInIndex is null "
              + " AND FailureCount<1 AND IsCompleted = 0 AND IsDeletedLANTENO=0"
              + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        System.Threading.Interlocked.Exchange(ref this.remainingFilesToIndexWithLucene, rowCount);

        if (!initialLoadOfExistingTotalsDone)
        {
          // Rows where DoneBasicSearchForTags is null drive the remaining basic-index count.
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
            "where DoneBasicSearchForTags is null"
            + " AND FailureCount<3 AND IsCompleted = 0 AND IsDeletedLANTENO=0"
            + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        else
        {
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
            "where DoneBasicSearchForTags is null"
            + " AND FailureCount<1 AND IsCompleted = 0 AND IsDeletedLANTENO=0"
            + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        System.Threading.Interlocked.Exchange(ref this.remainingFilesToBasicIndex, rowCount);

        // This filter has no FailureCount condition, so it returns the same count on the first and
        // later loads.
        int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
         "where CreatedRequiredSupportingRecords is null AND IsCompleted = 0 AND IsDeletedLANTENO=0"
        + " AND FileChangeState != 3").ToString(), out rowCount);
        System.Threading.Interlocked.Exchange(ref this.remainingFilesToRelatedTagsCreate, rowCount);

        if (!initialLoadOfExistingTotalsDone)
        {
          // Clean-up counts every open, undeleted row within the failure threshold that is not in
          // FileChangeState 3.
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
            "where IsCompleted = 0 AND FailureCount<3 AND IsDeletedLANTENO=0"
            + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        else
        {
          int.TryParse(uow.ExecuteScalar("select count(*) from FileImport " +
            "where IsCompleted = 0 AND FailureCount<1 AND IsDeletedLANTENO=0"
            + " AND FileChangeState != 3").ToString(), out rowCount);
        }
        System.Threading.Interlocked.Exchange(ref this.remainingFilesToCleanUp, rowCount);
        // Set only after every query has succeeded. An exception leaves it false, so the next call
        // uses the 3-failure threshold again.
        this.initialLoadOfExistingTotalsDone = true;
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

    /// <summary>
    /// Called after every counter change. Unless isIndexingChanged is true, it recomputes
    /// isIndexing from the remaining counts and fires IndexingComplete on a true-to-false
    /// transition, then always raises IndexingProgressChanged.
    /// </summary>
    public void RaiseProgressChanged(bool isIndexingChanged = false)
    {
      lock (lock_RefreshStatus)
      {
        if (!isIndexingChanged)
        {
          bool wasAlreadyIndexing = this.isIndexing;
          // For example, if the last remaining clean-up item is decremented while every other
          // count is 0, the sum becomes 0. isIndexing flips to false and IndexingComplete fires
          // once before the progress event.
          this.isIndexing = RemainingTotalNumberOfItemsToProcess > 0;
          if (wasAlreadyIndexing && !this.isIndexing)
          {
            var indexingCompleteEv = this.IndexingComplete;
            if (indexingCompleteEv != null)
            {
              try
              {
                indexingCompleteEv(this, new EventArgs());
              }
              catch
              {
              }
            }
          }
        }

        // The progress event is raised even when no count moved, for example after a batch
        // decrement of 0. Its exceptions are swallowed like those of IndexingComplete.
        var progressEv = this.IndexingProgressChanged;
        if (progressEv != null)
        {
          try
          {
            progressEv(this, new EventArgs());
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Both events are raised while lock_RefreshStatus is held. A handler that waits on another
    /// thread that needs this lock would block that thread until the handler returns.
    /// </summary>
    public event IndexingProgressChangedEventHandler IndexingProgressChanged;
    public event IndexingCompleteEventHandler IndexingComplete;
    #endregion Methods
  }
}
