/*
 * Runs the file capture end to end on a real container: each test writes text files into its own
 * temp tree, starts a load through the capture object, waits on the IndexingComplete signal, and
 * then checks the stored import, link and tag records and the text search. The constructor starts
 * the headless bootstrapper with its data folder under the temp root and sets the scan settings to
 * the Files folder. Dispose stops the stage threads, closes the indexer and the repository, and
 * deletes the tree. Start and Close can also be called inside a test to restart on the same data
 * folder. All waits share one completion event, so a test that waits twice needs a second
 * completed run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lanteno.Rummage.Business;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Rummage.Tests.Start;
using Unity;
using Xunit;

namespace Rummage.Tests.Business
{
    /// <summary>
    /// The capture pipeline as the start runs it: Rummage.exe's modules with the data folder in a
    /// temp folder, a folder tree beside it named as the folder to scan, and the index commands'
    /// calls on IIndexAndCapture.
    /// </summary>
    [Collection("Database")]
    public class CapturePipelineTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every wait, both on the completion event and in WaitUntil's polling, so
        /// a stuck pipeline fails the test after a minute instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// A random name under the temp folder gives each test instance its own tree, so one test's
        /// database and files are not seen by the next; Dispose deletes it recursively.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string files;
        /// <summary>
        /// These four fields are set again by each Start, so after a restart they point at the new
        /// container's objects.
        /// </summary>
        private IUnityContainer container;
        private IRummageRepository repo;
        private BusinessIndexAndCapture capture;
        private IRummageProgress progress;
        /// <summary>
        /// Auto-reset: one WaitOne consumes one Set, so each completed run releases one wait. A Set
        /// left from an earlier run releases the next wait at once, which is why one test calls
        /// Reset before its run.
        /// </summary>
        private readonly AutoResetEvent complete = new AutoResetEvent(false);

        public CapturePipelineTests()
        {
            // Files and Files\Sub must exist before the scan folder is set to Files; Sub holds the
            // tests' nested files.
            files = Path.Combine(root, "Files");
            Directory.CreateDirectory(Path.Combine(files, "Sub"));
            Start();
            IFileIndexAndCaptureSettings settings = container.Resolve<IFileIndexAndCaptureSettings>();
            settings.UserDefinedFoldersToScan = files;
            // Only the user folder is scanned; the default folder scan is off while the default
            // excludes stay on.
            settings.UseDefaultRummageFolderScan = false;
            settings.UseDefaultRummageFolderExcludes = true;
        }

        private void Start()
        {
            // The data folder is root\Data, a sibling of Files, so the scan of Files does not take
            // in the database files.
            container = new RummageHeadlessBootstrapper(Path.Combine(root, "Data")).RunAndGetContainer();
            repo = container.Resolve<IRummageRepository>();
            // Asked for its progress, the capture subscribes to IndexingComplete before the test
            // does, so its own handler has run when the test's runs.
            capture = (BusinessIndexAndCapture)container.Resolve<IIndexAndCapture>();
            progress = capture.StatusManager;
            // The handler is attached again on each Start, to the new progress object, and sets
            // the event shared by every wait.
            progress.IndexingComplete += (sender, e) => complete.Set();
        }

        private void Close()
        {
            // The stage threads end before the next start opens its database on the static connection.
            capture.AbortProcessing();
            // The result of WaitUntil is not checked, so after the timeout Close goes on to close
            // the indexer and the repository.
            WaitUntil(() => !capture.AreProcessingThreadsActive());
            // The indexer is closed before the repository is disposed; a following Start opens
            // both again on the same data folder.
            container.Resolve<IIndexer>().CloseDownIndexer();
            ((IDisposable)repo).Dispose();
        }

        /// <summary>
        /// Runs after every test, including those that already called Close and Start, in which
        /// case it closes the second start.
        /// </summary>
        public void Dispose()
        {
            Close();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The name may include a subfolder such as Sub, which must already exist. Returns the full
        /// path, the form Link looks up.
        /// </summary>
        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(files, name);
            File.WriteAllText(path, text);
            return path;
        }

        private void WaitForIndexingComplete()
        {
            // Blocks until the next completed run, failing with the message after Timeout; each
            // call consumes one completion.
            Assert.True(complete.WaitOne(Timeout), "indexing did not complete");
        }

        /// <summary>
        /// Polls every 10 ms until the condition holds or Timeout has passed. Returns false on
        /// timeout instead of failing, so the caller decides, mostly with Assert.True; a condition
        /// that holds at once returns without sleeping.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            DateTime giveUp = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > giveUp)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }

        private bool AllImportsCompleted()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // True when no import record is still open, counting only records not marked
                // deleted; each call opens and disposes its own unit of work.
                return !repo.GetIQuerableListOfRecords<IFileImport>(uow).Any(t => t.IsCompleted == false && t.IsDeletedLANTENO == false);
            }
        }

        private IFileLink Link(IUnitOfWork uow, string path)
        {
            // Links are matched on the upper-cased full path, for example a path ending
            // Files\alpha.txt is looked for as one ending FILES\ALPHA.TXT. SingleOrDefault gives
            // null when no link has the path and throws when two have it.
            string name = path.ToUpper();
            return repo.GetIQuerableListOfRecords<IFileLink>(uow).SingleOrDefault(x => x.FileFullPathAndNameInUCase == name);
        }

        private List<string> Search(string text)
        {
            // Returns the hashes of the matching files, which the tests compare with
            // FileLink.FileHash.
            return container.Resolve<IIndexSearcher>().FileSearch(text, true);
        }

        [Fact]
        public void InitialDataLoadCapturesEachFileIntoFileLinkTagsAndTheTextIndex()
        {
            string alpha = WriteFile("alpha.txt", "alpha words shared by all");
            string bravo = WriteFile("bravo.txt", "bravo words shared by all");
            string charlie = WriteFile(Path.Combine("Sub", "charlie.txt"), "charlie words shared by all");
            int progressChanges = 0;
            // Counted with Interlocked because the event is raised from the capture's stage
            // threads, not the test thread.
            progress.IndexingProgressChanged += (sender, e) => Interlocked.Increment(ref progressChanges);

            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                List<IFileImport> imports = repo.GetIQuerableListOfRecords<IFileImport>(uow).ToList();
                Assert.Equal(3, imports.Count);
                // One completed import per file, each stored in the index and none marked deleted.
                Assert.All(imports, imp => Assert.True(imp.IsCompleted == true && imp.IsDeletedLANTENO == false && imp.StoredInContentsInIndex == true));

                List<IFileTagAssociation> associations = repo.GetIQuerableListOfRecords<IFileTagAssociation>(uow).ToList();
                foreach (string path in new[] { alpha, bravo, charlie })
                {
                    IFileLink link = Link(uow, path);
                    Assert.NotNull(link);
                    Assert.Equal(Path.GetFileNameWithoutExtension(path), link.OriginalName);
                    List<string> tags = associations.Where(a => a.IFileToBeAssociatedWith.Oid == link.Oid)
                        .Select(a => ((ITagText)a.IAssociatedTag).TagData).ToList();
                    // The extension tag is upper case with its dot, while the folder tag keeps the
                    // folder's own case.
                    Assert.Contains(".TXT", tags);
                    Assert.Contains("Files", tags);
                }
                // Only charlie, in Files\Sub, also gets a tag for the Sub folder.
                Assert.Contains("Sub", associations.Where(a => a.IFileToBeAssociatedWith.Oid == Link(uow, charlie).Oid)
                    .Select(a => ((ITagText)a.IAssociatedTag).TagData));

                // bravo occurs in one file, so the search gives exactly that file's hash; shared
                // occurs in all three.
                Assert.Equal(new[] { Link(uow, bravo).FileHash }, Search("bravo"));
                Assert.Equal(3, Search("shared").Count);
            }
            Assert.True(progressChanges > 0);
            Assert.Equal(0, progress.RemainingTotalNumberOfItemsToProcess);
            // The cast reaches a flag that the progress interface does not carry.
            Assert.False(((StatusManager)progress).InconsistencyDetected);
            Assert.False(progress.IsIndexing);
            IFileIndexAndCaptureSettings settings = container.Resolve<IFileIndexAndCaptureSettings>();
            Assert.Equal(MajorOperation.NoAction, settings.CurrentMajorOperation);
            Assert.Equal(MinorOperation.Done, settings.CurrentMinorOperation);
            Assert.NotNull(settings.LastUTCDateTimeDrivesFullyScanned);
        }

        /// <summary>
        /// The main window's assistant builds its master list with these calls again when indexing
        /// completes; FILE TYPES and FOLDERS open the masters by these texts.
        /// </summary>
        [Fact]
        public void AfterAFirstIndexTheAssistantListsTheFileTypeAndFolderMasters()
        {
            WriteFile("alpha.txt", "alpha");
            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();

            IBusinessUnitFactory bus = container.Resolve<IBusinessUnitFactory>();
            IUnitOfWork uow = repo.GetNewUnitOfWork();
            // The unit of work is passed by ref, so these calls may replace it; the one disposed
            // below is whatever they left in uow.
            ITypeTag masterType = bus.GetMasterTagTypeAddIfMissing(ref uow);
            bus.SetupDynamicData(ref uow);
            // Lower-casing the hash text makes the check independent of the case the masters store
            // it in.
            List<string> masters = masterType.GetTagsMatchingType(-1, -1).Select(t => t.HashOfTagData.ToLower()).ToList();
            uow.Dispose();
            Assert.Contains("fileextensiontype", masters);
            Assert.Contains("masterfolders", masters);
        }

        [Fact]
        public void AThumbnailAskedForAFileIsStoredWithItsImage()
        {
            // The cast reaches a method the factory interface does not carry.
            BusinessUnitFactory bus = (BusinessUnitFactory)container.Resolve<IBusinessUnitFactory>();
            byte[] image = { 1, 2, 3 };
            IUnitOfWork uow = repo.GetNewUnitOfWork();
            // The hash text need not belong to any captured file; the test only reads the image
            // bytes back.
            bus.GetAssociatedThumbNailForFileAddIfMissing(ref uow, image, "HASH OF FILE");
            uow.Dispose();

            using (IUnitOfWork check = repo.GetNewUnitOfWork())
            {
                // Single also checks that the call stored exactly one thumbnail record.
                Assert.Equal(image, repo.GetIQuerableListOfRecords<IAssociatedImageFileThumbNail>(check).Single().Image);
            }
        }

        /// <summary>
        /// A tag as the main window makes it, looked for in the text of files.
        /// </summary>
        private void AddCustomTag(string text)
        {
            IBusinessUnitFactory bus = container.Resolve<IBusinessUnitFactory>();
            IUnitOfWork uow = repo.GetNewUnitOfWork();
            ITagText tag = repo.CreateRecord<ITagText>(uow);
            // The tag's type and parent are the hard-coded custom ones, so the test's filter on
            // CustomTags finds it.
            tag.ITypeOfTag = bus.GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.CustomTagType);
            tag.IParentTag = bus.GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.CustomTags);
            tag.RummageHardCodedMasterTagType = RummageHardCodedMasterTags.CustomTags;
            // Marks the tag to be looked for in file text; committing below, before any load
            // starts, makes the tag visible to the load.
            tag.IncludeTagInTxtContentSearches = true;
            tag.TagData = text;
            tag.Description = "";
            tag.Save();
            uow.CommitChanges();
            uow.Dispose();
        }

        [Fact]
        public void TagsLookedForInTextAreLinkedToTheFilesWhoseWordsHoldThem()
        {
            AddCustomTag("New York");
            AddCustomTag("C#");
            AddCustomTag("Boston");
            // The expected results show matching by words without regard to case: trip.txt holds
            // new york and C#, other.txt gets C# through its word C, but New and York apart do not
            // make New York, and Boston is in neither file.
            string trip = WriteFile("trip.txt", "Flights to new york, then some C# code.");
            string other = WriteFile("other.txt", "York is new; nothing in C.");

            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // Loads all associations and filters them in memory to tags under the custom
                // master; OrderBy makes the comparison independent of the order of the links.
                Func<string, string[]> customTags = path => repo.GetIQuerableListOfRecords<IFileTagAssociation>(uow).ToList()
                    .Where(a => a.IFileToBeAssociatedWith.Oid == Link(uow, path).Oid && a.IAssociatedTag.RummageHardCodedMasterTagType == RummageHardCodedMasterTags.CustomTags)
                    .Select(a => ((ITagText)a.IAssociatedTag).TagData).OrderBy(t => t).ToArray();
                Assert.Equal(new[] { "C#", "New York" }, customTags(trip));
                Assert.Equal(new[] { "C#" }, customTags(other));
            }
        }

        [Fact]
        public void DeletedFileLeavesFileLinkAndTheTextIndexOnTheNextLoad()
        {
            string kept = WriteFile("kept.txt", "kept words");
            string deleted = WriteFile(Path.Combine("Sub", "deleted.txt"), "deleted words");
            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();

            File.Delete(deleted);
            // The second load passes true, as every test does for a load after an earlier one on
            // the same data.
            capture.CallInitialDataLoad(true);
            WaitForIndexingComplete();
            // Polled after the completion: the test does not take IndexingComplete alone as proof
            // that every import record is closed.
            Assert.True(WaitUntil(AllImportsCompleted));

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Assert.Null(Link(uow, deleted));
                Assert.Empty(Search("deleted"));
                // words was in both files; after the delete only kept's hash is found.
                Assert.Equal(new[] { Link(uow, kept).FileHash }, Search("words"));
            }
        }

        [Fact]
        public void ADeletedFileWhoseRecordsCouldNotBeRemovedIsRemovedOnALaterPass()
        {
            string gone = WriteFile("gone.txt", "gone words");
            string failing = WriteFile("failing.txt", "failing words");
            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();
            // The database refuses to remove the failing file's tag links until the trigger goes.
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // SQLite trigger syntax: RAISE(ABORT) makes any delete of that one file's
                // FileTagAssociation rows fail, while other files' rows delete normally; the Oid
                // is joined into the text as a number.
                uow.ExecuteNonQuery("CREATE TRIGGER Refuse BEFORE DELETE ON FileTagAssociation WHEN old.FileToBeAssociatedWith = "
                    + Link(uow, failing).Oid + " BEGIN SELECT RAISE(ABORT, 'refused'); END");
            }

            File.Delete(gone);
            File.Delete(failing);
            // No wait for completion here; the test polls each file's link instead.
            capture.CallInitialDataLoad(true);
            Func<string, bool> removed = path =>
            {
                using (IUnitOfWork uow = repo.GetNewUnitOfWork())
                {
                    return Link(uow, path) == null;
                }
            };
            // gone's link goes while failing's delete is still refused, so one failed removal does
            // not hold up the others.
            Assert.True(WaitUntil(() => removed(gone)));
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                uow.ExecuteNonQuery("DROP TRIGGER Refuse");
            }
            // No load is started after the trigger is dropped, yet failing's link must go within
            // Timeout, so the removal is retried without a further call.
            Assert.True(WaitUntil(() => removed(failing)));
        }

        [Fact]
        public void RenamedFileKeepsItsFileLinkAndIndexedTextUnderItsNewName()
        {
            string before = WriteFile("before.txt", "renamed words");
            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();
            int linkOid;
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // The Oid is kept to check after the move that the same link record was reused,
                // not a new one made.
                linkOid = Link(uow, before).Oid;
            }

            // The move changes both the folder and the name.
            string after = Path.Combine(files, "Sub", "after.txt");
            File.Move(before, after);
            capture.CallInitialDataLoad(true);
            WaitForIndexingComplete();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Assert.Null(Link(uow, before));
                IFileLink link = Link(uow, after);
                Assert.Equal(linkOid, link.Oid);
                Assert.Equal(new[] { link.FileHash }, Search("renamed"));
            }
            Assert.True(AllImportsCompleted());
        }

        [Fact]
        public void FileCreatedInAWatchedFolderIsCaptured()
        {
            WriteFile("first.txt", "first words");
            // Unlike CallInitialDataLoad, this call also sets up watching of the scanned folders,
            // which the second wait depends on.
            capture.CallContactsLoadFollowedByDataLoadAndInitWatcher(false, false, false, false, false, true, true);
            WaitForIndexingComplete();

            string created = WriteFile(Path.Combine("Sub", "created.txt"), "created later");
            // No load is called, so only the folder watching can bring this second completion.
            WaitForIndexingComplete();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Assert.Equal(new[] { Link(uow, created).FileHash }, Search("later"));
            }
        }

        [Fact]
        public void PauseAllProcessesHoldsTheCaptureUntilStartAllProcesses()
        {
            WriteFile("one.txt", "one");
            WriteFile("two.txt", "two");
            capture.PauseAllProcesses();
            capture.CallInitialDataLoad(false);
            // Each queued file counts once in each of the six stages it goes through.
            Assert.True(WaitUntil(() => progress.RemainingTotalNumberOfItemsToProcess == 12));

            // A second later the count is the same, so nothing moved while paused.
            Thread.Sleep(1000);
            Assert.Equal(12, progress.RemainingTotalNumberOfItemsToProcess);
            // Both files wait at hashing, the first stage; the trailing space keeps 2 from also
            // matching a count such as 20.
            Assert.StartsWith("Left to Hash:2 ", capture.DetailOfOutStandingTasks);

            capture.StartAllProcesses();
            WaitForIndexingComplete();
            Assert.True(AllImportsCompleted());
            Assert.Equal(0, capture.NumberOfOutStandingTasks);
            // Compared in full, so any change to the wording or spacing of the status text breaks
            // this test.
            Assert.Equal("Left to Hash:0  Left to Create NTFS Links:0  Left to Store Contents in Index:0  Left to do basic tagging: 0  Left to Create FileLink Record:0"
                + "  Left to Create Supporting Data:0  Left to Delete:0  Remaining Files to process:0", capture.DetailOfOutStandingTasks);
        }

        [Fact]
        public void StartAllProcessesReleasesAPauseAskedForBeforeTheCaptureStarted()
        {
            // Pause and start both happen before any load, and the later load must run with no
            // further StartAllProcesses.
            capture.PauseAllProcesses();
            capture.StartAllProcesses();
            WriteFile("one.txt", "one");

            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();
            Assert.True(AllImportsCompleted());
        }

        [Fact]
        public void ALaterStartWatchesTheFoldersOfTheFirstScan()
        {
            WriteFile("first.txt", "first words");
            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();
            // Close and Start on the same data folder act as a program restart; no load is called
            // after it.
            Close();

            Start();
            // What the tray module does when the start finds the window not shown yet.
            capture.SetToTrayModeCapture();
            capture.StartAllProcesses();
            string later = WriteFile("later.txt", "written after the start");
            // With no load after the restart, this completion can only come from watching the
            // folders of the first scan.
            WaitForIndexingComplete();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Assert.Equal(new[] { Link(uow, later).FileHash }, Search("after"));
            }
        }

        [Fact]
        public void AFolderAddedBySaveIsWatched()
        {
            WriteFile("first.txt", "first words");
            capture.CallContactsLoadFollowedByDataLoadAndInitWatcher(false, false, false, false, false, true, true);
            WaitForIndexingComplete();
            string added = Path.Combine(root, "Added");
            Directory.CreateDirectory(added);
            File.WriteAllText(Path.Combine(added, "there.txt"), "there before");
            // Folders to scan are separated by semicolons.
            container.Resolve<IFileIndexAndCaptureSettings>().UserDefinedFoldersToScan = files + ";" + added;
            // The configuration screen's Save.
            capture.UpdateContacts(false, false, false, false, false);
            capture.CallInitialDataLoad(true);
            // This wait covers the load, which takes in the file already in the added folder.
            WaitForIndexingComplete();

            string created = Path.Combine(added, "created.txt");
            File.WriteAllText(created, "created later");
            // This second wait needs the added folder to be watched, since nothing else starts a
            // run.
            WaitForIndexingComplete();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Assert.Equal(new[] { Link(uow, created).FileHash }, Search("later"));
            }
        }

        [Fact]
        public void FilesOfAnIgnoredExtensionAreNotCaptured()
        {
            // The test expects the list to accept names with or without a dot and in either case:
            // LOG here excludes ignored.log.
            container.Resolve<IFileIndexAndCaptureSettings>().FileExtensionsIgnoredByCapture = "tmp, .LOG";
            string kept = WriteFile("kept.txt", "kept words");
            string ignored = WriteFile("ignored.log", "ignored words");

            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Assert.NotNull(Link(uow, kept));
                Assert.Null(Link(uow, ignored));
                // A single import record means the ignored file got no import record at all.
                Assert.Equal(1, repo.GetIQuerableListOfRecords<IFileImport>(uow).Count());
            }
        }

        [Fact]
        public void AFileReplacedUnderTheSameNameKeepsAFileLinkAndTheRunCompletes()
        {
            string same = WriteFile("same.txt", "old words");
            for (int i = 0; i < 30; i++)
            {
                // Thirty files named gone0.txt to gone29.txt, all removed with Sub before the
                // restart.
                WriteFile(Path.Combine("Sub", "gone" + i + ".txt"), "gone " + i);
            }
            capture.CallInitialDataLoad(false);
            WaitForIndexingComplete();
            Close();

            // While Rummage is closed the file is replaced and thirty others are deleted, so the
            // delete stage's batch is still open when the file-link stage could take the new file.
            Directory.Delete(Path.Combine(files, "Sub"), true);
            File.Delete(same);
            WriteFile("same.txt", "new words");
            File.SetCreationTimeUtc(same, DateTime.UtcNow.AddDays(-1));
            File.SetLastWriteTimeUtc(same, DateTime.UtcNow.AddDays(-1));
            Start();
            // The load runs here and the processes are started only at StartAllProcesses below,
            // after the record is edited.
            container.Resolve<IInitialDataLoad>().LoadData();
            // The new file's record hashed as the hashing stage does, so both stages start on the
            // one path together.
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // Single expects exactly one open import marked NEW_TMP_FILE, the one for the
                // replaced same.txt.
                IFileImport added = repo.GetIQuerableListOfRecords<IFileImport>(uow).Single(t => t.IsCompleted == false && t.FileChangeState == EnumFileChangeState.NEW_TMP_FILE);
                added.HashOfFile = Hashing.Hash(same);
                added.FullFileNameToUseDuringProcessing = same;
                added.Save();
                uow.CommitChanges();
            }
            // Only the run that starts here counts.
            complete.Reset();
            capture.StartAllProcesses();
            WaitForIndexingComplete();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // The file's new text is found under the hash of the link that same.txt holds
                // after the run.
                Assert.Equal(new[] { Link(uow, same).FileHash }, Search("new"));
            }
            Assert.True(AllImportsCompleted());
        }
    }
}
