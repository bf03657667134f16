/*
 * Runs the start-up data load over a temp folder tree and checks the FileImport rows its folder
 * scan queues: each file once as new on the first scan, and on later scans only the changed,
 * deleted and moved ones with their old name, folder and extension. The helpers write files with a
 * fixed modified time, read waiting rows through the repository or single columns through SQL, and
 * do what the capture leaves behind by adding a FileLink for each waiting row and completing it,
 * which a later scan compares the folder against. The last test checks which waiting rows each
 * capture stage query hands out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Rummage.Tests.Start;
using Unity;
using Xunit;

namespace Rummage.Tests.Business
{
    /// <summary>
    /// The folder scan as the start runs it: Rummage.exe's modules with the data folder in a temp
    /// folder, and a folder tree beside it that the user's settings name as the folder to scan.
    /// </summary>
    [Collection("Database")]
    public class FolderScanTests : IDisposable
    {
        /// <summary>
        /// One random temp folder holds both the scanned tree and the data folder, so Dispose
        /// deletes everything with it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string files;
        private readonly IUnityContainer container;
        private readonly IRummageRepository repo;
        private readonly IInitialDataLoad dataLoad;
        /// <summary>
        /// Every written file gets this UTC modified time, so tests can compare
        /// LastModifiedDateOfFile with it exactly.
        /// </summary>
        private readonly DateTime written = new DateTime(2020, 3, 1, 10, 0, 0, DateTimeKind.Utc);

        public FolderScanTests()
        {
            files = Path.Combine(root, "Files");
            Directory.CreateDirectory(Path.Combine(files, "Sub"));
            // Data sits beside Files, outside the folder that is scanned.
            container = new RummageHeadlessBootstrapper(Path.Combine(root, "Data")).RunAndGetContainer();
            repo = container.Resolve<IRummageRepository>();
            IFileIndexAndCaptureSettings settings = container.Resolve<IFileIndexAndCaptureSettings>();
            settings.UserDefinedFoldersToScan = files;
            // With the default scan off and the default excludes on, only the Files tree is
            // scanned.
            settings.UseDefaultRummageFolderScan = false;
            settings.UseDefaultRummageFolderExcludes = true;
            dataLoad = container.Resolve<IInitialDataLoad>();
        }

        public void Dispose()
        {
            // The indexer and the repository are closed before the tree holding their data is
            // deleted.
            container.Resolve<IIndexer>().CloseDownIndexer();
            ((IDisposable)repo).Dispose();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A file with its own size, last written at a fixed time.
        /// </summary>
        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(files, name);
            File.WriteAllText(path, text);
            // Set after the write, since writing moves the modified time to now.
            File.SetLastWriteTimeUtc(path, written);
            return path;
        }

        /// <summary>
        /// The files waiting in FileImport, by full name.
        /// </summary>
        private Dictionary<string, IFileImport> Queued(IUnitOfWork uow)
        {
            // Keys are the upper-case full names the scan stores; ToDictionary throws on a
            // duplicate key, so a file queued twice fails the test.
            return repo.GetIQuerableListOfRecords<IFileImport>(uow)
                .Where(t => t.IsCompleted == false && t.IsDeletedLANTENO == false)
                .ToDictionary(t => t.FullFileNameForImport);
        }

        private object Column(IUnitOfWork uow, string column, string path)
        {
            // Reads one column of the waiting row by SQL; the path is upper-cased to match the
            // stored key, and integer columns come back as long, as the 1L and 0L asserts show.
            return uow.ExecuteScalar("select " + column + " from FileImport where IsCompleted = 0 and IsDeletedLANTENO = 0 and FullFileNameForImport = @f",
                new[] { "@f" }, new object[] { path.ToUpper() });
        }

        /// <summary>
        /// What the capture leaves once it has been through the queued files: each file recorded
        /// in FileLink as the file link stage records it, and its FileImport row completed.
        /// </summary>
        private void RecordQueuedFilesAsTheCaptureDoes()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // The dictionary is built before the loop, so completing rows inside it does not
                // change what is iterated.
                foreach (IFileImport imp in Queued(uow).Values)
                {
                    IFileLink link = repo.CreateRecord<IFileLink>(uow);
                    link.OriginalFileLocation = imp.FilePathForImport;
                    link.OriginalName = imp.FileNameForImport;
                    link.OriginalExtension = imp.FileExtensionForImport;
                    link.FileFullPathAndNameInUCase = imp.FullFileNameForImport;
                    // A hash made from the full name, so each file gets a different one.
                    link.FileHash = "HASH OF " + imp.FullFileNameForImport;
                    link.FileSize = imp.FileSize;
                    link.FileLastModifiedDate = imp.LastModifiedDateOfFile;
                    link.FileCreatedDate = imp.CreatedDateOfFile;
                    link.Save();
                    // Once linked and completed, the row drops out of Queued, so after a later
                    // scan only that scan's rows are waiting.
                    imp.IFileLink = link;
                    imp.IsCompleted = true;
                }
                // One commit covers every link and row.
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// NTFS keeps a file's creation time when the file is written, so a scan finds the creation
        /// time recorded before; Mono on Linux reports the earlier of the modified and status-change
        /// times, which every write moves. The recorded creation time is set to what the file now
        /// reports, so the scan and the record agree as they do on NTFS.
        /// </summary>
        private void KeepCreationTimeAsNTFSDoes(string path)
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                string name = path.ToUpper();
                // Single throws unless exactly one link has this upper-case name.
                IFileLink link = repo.GetIQuerableListOfRecords<IFileLink>(uow).Single(x => x.FileFullPathAndNameInUCase == name);
                link.FileCreatedDate = new FileInfo(path).CreationTimeUtc;
                link.Save();
                uow.CommitChanges();
            }
        }

        [Fact]
        public void FirstScanQueuesEachFileOfTheFoldersToScanOnceAsNew()
        {
            string a = WriteFile("a.txt", "alpha");
            string b = WriteFile(Path.Combine("Sub", "b.doc"), "bravo bravo");
            // Skip lies under Files, so only the not-to-scan setting below keeps x.txt out.
            Directory.CreateDirectory(Path.Combine(files, "Skip"));
            WriteFile(Path.Combine("Skip", "x.txt"), "x-ray");
            container.Resolve<IFileIndexAndCaptureSettings>().UserDefinedFoldersNotToScan = Path.Combine(files, "Skip");

            // Scanning twice checks that the second scan queues nothing more while the first
            // scan's rows still wait.
            dataLoad.LoadData();
            dataLoad.LoadData();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Dictionary<string, IFileImport> queued = Queued(uow);
                Assert.Equal(new[] { a.ToUpper(), b.ToUpper() }, queued.Keys.OrderBy(k => k));
                IFileImport bImport = queued[b.ToUpper()];
                Assert.Equal(EnumFileChangeState.NEW_TMP_FILE, bImport.FileChangeState);
                // The name is stored without extension, the extension with its dot, and the folder
                // without the file name.
                Assert.Equal("b", bImport.FileNameForImport);
                Assert.Equal(".doc", bImport.FileExtensionForImport);
                Assert.Equal(Path.Combine(files, "Sub"), bImport.FilePathForImport);
                // 11 is the byte length of bravo bravo as File.WriteAllText writes it, in UTF-8
                // without a byte order mark.
                Assert.Equal(11, bImport.FileSize);
                Assert.Equal(written, bImport.LastModifiedDateOfFile);
            }
            IRummageProgress progress = container.Resolve<IRummageProgress>();
            Assert.Equal(2, progress.RemainingFilesToIndexWithLucene);
            // Two folders: Files and Sub; Skip is not counted.
            Assert.Equal(2, progress.FoldersScanned);
            // The scanning flag is clear again once LoadData returns.
            Assert.False(progress.IsScanningForChanges);
        }

        [Fact]
        public void NextScanQueuesTheChangedDeletedAndMovedFilesAndLeavesTheOthersAlone()
        {
            string changed = WriteFile("changed.txt", "one");
            string deleted = WriteFile("deleted.txt", "two two");
            string renamed = WriteFile(Path.Combine("Sub", "old name.doc"), "three three three");
            string same = WriteFile("same.txt", "four four four four");
            dataLoad.LoadData();
            // The four new rows are linked and completed, so the next scan compares against
            // recorded files.
            RecordQueuedFilesAsTheCaptureDoes();

            File.AppendAllText(changed, " more");
            // The new length and write time both differ from the record.
            File.SetLastWriteTimeUtc(changed, written.AddHours(1));
            KeepCreationTimeAsNTFSDoes(changed);
            File.Delete(deleted);
            string newName = Path.Combine(files, "Sub", "new name.doc");
            // A move within Sub, so only the name changes.
            File.Move(renamed, newName);
            dataLoad.LoadData();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Dictionary<string, IFileImport> queued = Queued(uow);
                // same.txt is unchanged and not queued again, and deleted.txt is queued under its
                // old name.
                Assert.Equal(new[] { changed.ToUpper(), deleted.ToUpper(), newName.ToUpper() }, queued.Keys.OrderBy(k => k));
                // Code 2 covers both a content change and, below, a rename; FileContentChanged
                // tells them apart.
                Assert.Equal(2, (int)queued[changed.ToUpper()].FileChangeState);
                Assert.Equal(1L, Column(uow, "FileContentChanged", changed));
                // The changed file's row keeps its link to the recorded file.
                Assert.NotNull(queued[changed.ToUpper()].IFileLink);
                Assert.Equal(3, (int)queued[deleted.ToUpper()].FileChangeState);
                Assert.Equal(2, (int)queued[newName.ToUpper()].FileChangeState);
                // The renamed file's row carries its old name and no content change instead of
                // being queued as new.
                Assert.Equal("old name", Column(uow, "FileOldName", newName));
                Assert.Equal(0L, Column(uow, "FileContentChanged", newName));
            }
            IRummageProgress progress = container.Resolve<IRummageProgress>();
            Assert.Equal(1, progress.RemainingFilesToDelete);
            // The counter keeps the four from the first scan, since recording the rows does not
            // lower it, and adds the changed and renamed files; the deleted one goes to
            // RemainingFilesToDelete instead.
            Assert.Equal(4 + 2, progress.RemainingFilesToIndexWithLucene);
        }

        [Fact]
        public void FileMovedRenamedAndGivenAnotherExtensionIsQueuedWithItsOldFolder()
        {
            string moving = WriteFile(Path.Combine("Sub", "report.txt"), "moving on");
            dataLoad.LoadData();
            RecordQueuedFilesAsTheCaptureDoes();

            string moved = Path.Combine(files, "summary.md");
            // Folder, name and extension all change in one move.
            File.Move(moving, moved);
            dataLoad.LoadData();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // Single shows the move is not also queued as a deletion of the old path.
                IFileImport import = Queued(uow).Values.Single();
                Assert.Equal(moved.ToUpper(), import.FullFileNameForImport);
                Assert.Equal(2, (int)import.FileChangeState);
                // The old folder and old extension are read as properties; the old name is read by
                // SQL.
                Assert.Equal(Path.Combine(files, "Sub"), import.FileOldFolder);
                Assert.Equal(".txt", import.FileOldExtension);
                Assert.Equal("report", Column(uow, "FileOldName", moved));
            }
        }

        [Fact]
        public void ARecordedFileWithNoFolderDoesNotHideTheDeletedFiles()
        {
            string deleted = WriteFile("deleted.txt", "gone");
            dataLoad.LoadData();
            RecordQueuedFilesAsTheCaptureDoes();
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // A link with a full name and a name but no folder, extension, hash or size.
                IFileLink noFolder = repo.CreateRecord<IFileLink>(uow);
                noFolder.FileFullPathAndNameInUCase = "NOTES";
                noFolder.OriginalName = "NOTES";
                noFolder.Save();
                uow.CommitChanges();
            }

            File.Delete(deleted);
            dataLoad.LoadData();

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Dictionary<string, IFileImport> queued = Queued(uow);
                Assert.Equal(3, (int)queued[deleted.ToUpper()].FileChangeState);
                // The folderless record, which names no file in the scanned tree, is queued as
                // deleted beside the real deleted file.
                Assert.Equal(3, (int)queued["NOTES"].FileChangeState);
            }
        }
        [Fact]
        public void EachCaptureStageIsHandedTheQueuedFilesOnlyWhileItsWorkOnThemIsLeft()
        {
            string fresh = WriteFile("fresh.txt", "1");
            string hashed = WriteFile("hashed.txt", "22");
            string throughEveryStage = WriteFile("done.txt", "333");
            string completed = WriteFile("completed.txt", "4444");
            string deleted = WriteFile("deleted.txt", "55555");
            // All five start as new waiting rows.
            dataLoad.LoadData();
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // Sets columns straight by SQL on the row with this upper-case name, giving each
                // file a different stage state.
                Action<string, string> set = (path, values) => uow.ExecuteNonQuery(
                    "update FileImport set " + values + " where FullFileNameForImport = @f", new[] { "@f" }, new object[] { path.ToUpper() });
                set(hashed, "HashOfFile = 'H'");
                set(throughEveryStage, "HashOfFile = 'H', FileLinkConnected = 1, CreatedRequiredSupportingRecords = 1, DoneBasicSearchForTags = 1, StoredInContentsInIndex = 1");
                set(completed, "HashOfFile = 'H', IsCompleted = 1");
                set(deleted, "FileChangeState = 3");
            }

            IBusinessUnitFactory bus = container.Resolve<IBusinessUnitFactory>();
            // work is passed by ref to each query, so the one disposed at the end is whatever the
            // calls leave in it.
            IUnitOfWork work = repo.GetNewUnitOfWork();
            Func<IQueryable<IFileImport>, string[]> names = q => q.Select(t => t.FileNameForImport).OrderBy(n => n).ToArray();
            // Only fresh: deleted has no hash either but is kept out by its change state.
            Assert.Equal(new[] { "fresh" }, names(bus.FilesNeedingHashing(ref work)));
            // Rows with a hash that are not completed, including done although its link flag is
            // already set.
            Assert.Equal(new[] { "done", "hashed" }, names(bus.FilesNeedingFileLinkRecordAddingOrUpdating(ref work)));
            // Only done has every stage flag set.
            Assert.Equal(new[] { "done" }, names(bus.FileImportRecordsReadyForCleanUp(ref work)));
            // Only the row with change state 3.
            Assert.Equal(new[] { "deleted" }, names(bus.FilesNeedingDeleting(ref work)));
            work.Dispose();
        }
    }
}
