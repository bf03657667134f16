/*
 * Exercises the data layer that the headless bootstrapper loads on a SQLite file in a temp folder,
 * through IRummageRepository and its units of work. Records are created through the repository,
 * saved and committed, then checked either through the object graph or with raw SQL over the table
 * and column names. NewFile and NewTag build the minimal file and tag records most tests need.
 * Because the connection is static, the class runs in the "Database" collection, and Dispose
 * releases the repository before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Xpo.DB.Exceptions;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Rummage.Model.Helpers;
using Lanteno.Utils.Interfaces;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Rummage.Tests.Start;
using Unity;
using Unity.Resolution;
using Xunit;

namespace Rummage.Tests.Model
{
    /// <summary>
    /// The data layer as the start loads it: ModelModule in Rummage.exe's catalog, the SQLite file
    /// in a temp folder. The connection, XPO's defaults and the module's container are static, so
    /// every test that starts the model runs in the "Database" collection, one at a time.
    /// </summary>
    [Collection("Database")]
    public class ModelTests : IDisposable
    {
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly IUnityContainer container;
        private readonly IRummageRepository repo;

        public ModelTests()
        {
            container = new RummageHeadlessBootstrapper(dataFolder).RunAndGetContainer();
            repo = container.Resolve<IRummageRepository>();
        }

        public void Dispose()
        {
            ((IDisposable)repo).Dispose();
            Directory.Delete(dataFolder, true);
        }

        private IFileLink NewFile(IUnitOfWork uow, string name, string hash)
        {
            // Sets the upper-cased full path, original name, hash and modified time; the modified
            // time of now is what puts the file into the "Last week" date group further down.
            IFileLink file = repo.CreateRecord<IFileLink>(uow);
            file.FileFullPathAndNameInUCase = @"C:\DOCS\" + name;
            file.OriginalName = name;
            file.FileHash = hash;
            file.FileLastModifiedDate = DateTime.UtcNow;
            file.Save();
            return file;
        }

        /// <summary>
        /// A null type is allowed, which yields a tag that belongs to no tag type.
        /// </summary>
        private ITagText NewTag(IUnitOfWork uow, string text, ITypeTag type)
        {
            ITagText tag = repo.CreateRecord<ITagText>(uow);
            tag.TagData = text;
            tag.ITypeOfTag = type;
            tag.Save();
            return tag;
        }

        [Fact]
        public void RecordsCommittedInOneUnitOfWorkAreReadBackWithTheirReferencesInANewOne()
        {
            int tagOid;
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                ITypeTag type = repo.CreateRecord<ITypeTag>(uow);
                type.TypeName = "Colour";
                IFileTagAssociation link = repo.CreateRecord<IFileTagAssociation>(uow);
                link.IAssociatedTag = NewTag(uow, "Red", type);
                link.IFileToBeAssociatedWith = NewFile(uow, "RED.TXT", "H1");
                link.Save();
                uow.CommitChanges();
                // The Oid is read after the commit so the second unit of work can look the tag up
                // by key.
                tagOid = link.IAssociatedTag.Oid;
            }

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                IFileTagAssociation link = repo.GetIQuerableListOfRecords<IFileTagAssociation>(uow).Single();
                ITagText tag = uow.GetObjectByKey<ITagText>(tagOid);
                // Within one unit of work a key maps to one object, so the link's reference and
                // the lookup by key are expected to be the same instance.
                Assert.Same(tag, link.IAssociatedTag);
                // The hash is the tag text upper-cased: "Red" becomes "RED".
                Assert.Equal("RED", tag.HashOfTagData);
                Assert.Equal("Colour", tag.ITypeOfTag.TypeName);
                Assert.Equal("RED.TXT", link.IFileToBeAssociatedWith.OriginalName);
                Assert.Equal(new IBaseTag[] { tag }, ((IFileLink)link.IFileToBeAssociatedWith).LinkedTags.ToArray());
                // The association made in the first unit of work is seen from both sides, the file
                // listing the tag and the tag counting one file.
                Assert.Equal(1, tag.CountOfLinkedFiles);
            }
        }

        [Fact]
        public void RemovingALinkedTagUnlinksItAtTheCommit()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                IFileLink file = NewFile(uow, "A.TXT", "H1");
                ITagText tag = NewTag(uow, "Red", null);
                IFileTagAssociation link = repo.CreateRecord<IFileTagAssociation>(uow);
                link.IAssociatedTag = tag;
                link.IFileToBeAssociatedWith = file;
                uow.CommitChanges();

                file.RemoveLinkedTag(tag);
                // Until the commit the file still lists the tag.
                Assert.Single(file.LinkedTags);
                uow.CommitChanges();
                Assert.Empty(file.LinkedTags);
                // No GCRecord filter here, so a count of 0 means the association row is gone from
                // the table, not just marked as deleted. SQLite returns count(*) as a long.
                Assert.Equal(0L, uow.ExecuteScalar("select count(*) from FileTagAssociation"));
            }
        }

        [Fact]
        public void RawSqlOverFileImportSeesCommittedRowsByTheirColumnNames()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                foreach (string name in new[] { "A.TXT", "B.TXT" })
                {
                    IFileImport import = repo.CreateRecord<IFileImport>(uow);
                    import.FullFileNameForImport = @"C:\DOCS\" + name;
                    import.IsCompleted = false;
                    import.IsDeletedLANTENO = false;
                    import.FileChangeState = EnumFileChangeState.NEW_TMP_FILE;
                    import.Save();
                }
                uow.CommitChanges();
                // Only imports with no file link, not deleted and in the given change state are
                // counted; both new imports qualify, so the count is 2.
                const string waiting = "select count(*) from FileImport where FileLinkConnected is null AND IsDeletedLANTENO=0 AND FileChangeState = 1";
                Assert.Equal(2L, uow.ExecuteScalar(waiting));

                // Marking one import as done is expected to drop it from the query after the
                // commit, leaving 1.
                repo.GetIQuerableListOfRecords<IFileImport>(uow).First().DoneFileLink = true;
                uow.CommitChanges();
                Assert.Equal(1L, uow.ExecuteScalar(waiting));
            }
        }

        [Fact]
        public void IdsStoredInATempTableCanBeJoinedByAnotherUnitOfWork()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                NewFile(uow, "A.TXT", "H1");
                NewFile(uow, "B.TXT", "H2");
                NewFile(uow, "C.TXT", "H3");
                uow.CommitChanges();

                // The list holds a duplicate H1 and a value with a quote that matches no file. The
                // join gives 2 rows, H1 and H3, not 3, so the duplicate does not yield a second
                // match. The table is built outside this unit of work yet can be joined from it.
                string table = repo.StoreIdsInTempTable(new List<string> { "H1", "H3", "H1", "O'NEIL" });

                Assert.Equal(2L, uow.ExecuteScalar("select count(*) from " + table + " inner join FileLink on FileLink.FileHash=" + table + ".FileHash"));
            }
        }

        [Fact]
        public void GetRecordAddIfDoesntExistAddsTheRecordOnceThenFindsIt()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                ITypeTag added = repo.GetRecordAddIfDoesntExist<ITypeTag>(uow, x => x.TypeName == "Folder Type", false);
                ITypeTag found = repo.GetRecordAddIfDoesntExist<ITypeTag>(uow, x => x.TypeName == "Folder Type", false);
                // The record added on the first call already has a nonzero Oid, and the second
                // call returns that same instance rather than a second record.
                Assert.NotEqual(0, added.Oid);
                Assert.Same(added, found);

                IFileLink file = NewFile(uow, "A.TXT", "H1");
                ITagText tag = NewTag(uow, "Red", added);
                uow.CommitChanges();
                // The lookup is by references to objects committed just above; calling again
                // returns the same association.
                IFileTagAssociation link = repo.GetRecordAddIfDoesntExist<IFileTagAssociation>(uow, x => x.IAssociatedTag == tag && x.IFileToBeAssociatedWith == file);
                Assert.Same(file, link.IFileToBeAssociatedWith);
                Assert.Same(link, repo.GetRecordAddIfDoesntExist<IFileTagAssociation>(uow, x => x.IAssociatedTag == tag && x.IFileToBeAssociatedWith == file));
                // Two calls for the same type name leave one TypeTag row.
                Assert.Equal(1L, uow.ExecuteScalar("select count(*) from TypeTag"));
            }
        }

        [Fact]
        public void GetRecordAddIfDoesntExistCallsAnAddFunctionThatAddsNoMatchOnceAndGivesNull()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                int calls = 0;
                // With no match the add function runs once, on the first call, and because it
                // returns false the method gives null.
                Assert.Null(repo.GetRecordAddIfDoesntExist<ITypeTag>(uow, x => x.TypeName == "Folder Type", s => { Assert.Equal(1, ++calls); return false; }));
            }
        }

        [Fact]
        public void DeleteAllRecordsInTableWithoutTheCommitFlagLeavesTheCommitToTheCaller()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                repo.GetRecordAddIfDoesntExist<ITypeTag>(uow, x => x.TypeName == "Folder Type", false);
                repo.DeleteAllRecordsInTable<ITypeTag>(uow, false);
                // XPO marks deleted rows through GCRecord; without the commit flag the row still
                // counts as live here and only goes after the caller commits.
                Assert.Equal(1L, uow.ExecuteScalar("select count(*) from TypeTag where GCRecord is null"));
                uow.CommitChanges();
                Assert.Equal(0L, uow.ExecuteScalar("select count(*) from TypeTag where GCRecord is null"));
            }
        }

        [Fact]
        public void ASettingWrittenAtOneLevelIsReadBackFallingBackToLowerLevelsWhenAsked()
        {
            const RummageSettingEnum name = RummageSettingEnum.MaxThreadsProcessingBackupFilesQueue;
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                // The last argument creates the global setting when it is missing, so there is a
                // record to write the value into.
                ISettingItem<int> global = repo.GetSetting<int>(name, false, SettingLevel.Global, uow, true);
                global.SettingValue = 4;
                repo.SaveRecord(global.BaseSettingItem);
            }

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Assert.Equal(4, repo.GetSetting<int>(name, false, SettingLevel.Global, uow, false).SettingValue);
                // Asked at the User level with fallback on, where no user value exists, the global
                // value 4 is returned; with fallback off, null is returned.
                Assert.Equal(4, repo.GetSetting<int>(name, true, SettingLevel.User, uow, false).SettingValue);
                Assert.Null(repo.GetSetting<int>(name, false, SettingLevel.User, uow, false));
            }
        }

        [Fact]
        public void TheDateMasterTagMatchesItsDateGroupsAndTheyCountFilesInTheirRange()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                ITagText master = NewTag(uow, "Date", null);
                NewFile(uow, "A.TXT", "H1");
                uow.CommitChanges();
                foreach (DateTimeSpecialEnum range in new[] { DateTimeSpecialEnum.LastWeek, DateTimeSpecialEnum.NextWeek, DateTimeSpecialEnum.LastMonth })
                {
                    // Unity matches ParameterOverride by constructor parameter name, so "type" and
                    // "parent" must match the date group's constructor.
                    master.DynamicChildTags.Add(container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", range), new ParameterOverride("parent", master)));
                }

                // Only children whose text contains "week" are kept: Last week and Next week, not
                // Last month. They come back in the order they were added.
                ISimpleTag[] weeks = master.MatchingChildTags(100, "week", repo.GetNewUnitOfWork()).ToArray();

                Assert.Equal(new[] { "Last week", "Next week" }, weeks.Select(t => t.ToString()));
                // The file modified now falls inside Last week's range and outside Next week's,
                // giving counts 1 and 0.
                Assert.Equal(new[] { 1, 0 }, weeks.Select(t => t.CountOfLinkedFiles));
            }
        }

        [Fact]
        public void TagsOfATypeAreFoundByTheirTextAPageAtATime()
        {
            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                ITypeTag type = repo.CreateRecord<ITypeTag>(uow);
                type.TypeName = "Last Names";
                foreach (string name in new[] { "Smith", "Jones", "Smithers", "Goldsmith" })
                {
                    NewTag(uow, name, type);
                }
                NewTag(uow, "Smithy", null);
                uow.CommitChanges();

                // Matching ignores case and finds the text anywhere in the tag, here "SMITH"
                // inside "Goldsmith". It is limited to the type's own tags, so the untyped
                // "Smithy" and the non-matching "Jones" are left out. With -1 all three matches
                // come back, in insertion order.
                Assert.Equal(new[] { "Smith", "Smithers", "Goldsmith" }, type.GetTagsMatchingType(-1, "SMITH").Select(t => t.TagAsTxt));
                // A page size of 1 at page index 1 skips "Smith" and gives the second match,
                // "Smithers".
                Assert.Equal(new[] { "Smithers" }, type.GetTagsMatchingType(1, "smith", 1, repo.GetNewUnitOfWork()).Select(t => t.TagAsTxt));
            }
        }
    }
}
