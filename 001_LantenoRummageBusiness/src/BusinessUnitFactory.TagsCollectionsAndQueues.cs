using System;
using System.Collections.Concurrent;
using System.Linq;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Business
{
    public partial class BusinessUnitFactory : IBusinessUnitFactory
    {
        #region Progress

        /// <summary>
        /// The progress service resolved at construction; the scan counts the files it queues in it.
        /// </summary>
        public IRummageProgress StatusManager
        {
            get { return statusManager; }
        }

        #endregion

        #region Tags

        /// <summary>
        /// The tag with this data under this parent; when there is none it is made and committed
        /// in the unit of work, so it has its Oid and later look-ups find it.
        /// </summary>
        public T AddTagIfMissing<T, U>(ref IUnitOfWork uow, U tag, string desc,
            ITypeTag typeOfTag, IBaseTag parentTag, IAssociatedImage image,
            bool includeTagInTxtContentSearches, bool primaryTag, RummageHardCodedMasterTags primaryTagType)
            where T : ITagBaseTagWithData<U>
        {
            // Tags are told apart by their data in upper case and by their parent, so ".jpg" and
            // ".JPG" under the same master are one tag, while "Docs" as a folder and as a custom
            // tag are two.
            string hashOfTagData = Hashing.GetHashOfDataInTag(tag, false);
            int parentOid = parentTag == null ? 0 : parentTag.Oid;
            T existingTag = repository.GetIQuerableListOfRecords<T>(uow)
                .Where(x => x.HashOfTagData == hashOfTagData && (x.IParentTag == null ? 0 : x.IParentTag.Oid) == parentOid)
                .FirstOrDefault();
            if (existingTag != null)
            {
                return existingTag;
            }

            T newTag = repository.CreateRecord<T>(uow);
            newTag.TagData = tag;
            newTag.Description = desc;
            newTag.ITypeOfTag = typeOfTag;
            newTag.IParentTag = parentTag;
            newTag.ITagImage = image;
            newTag.IncludeTagInTxtContentSearches = includeTagInTxtContentSearches;
            newTag.IsPrimaryTag = primaryTag;
            newTag.RummageHardCodedMasterTagType = primaryTagType;
            newTag.Save();
            try
            {
                uow.CommitChanges();
            }
            catch (Exception e)
            {
                // Another capture thread stored a tag with this data and type first (the pair is
                // unique): that one is used.
                if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                {
                    throw;
                }
                newTag.Delete();
                int typeOid = typeOfTag == null ? 0 : typeOfTag.Oid;
                return repository.GetIQuerableListOfRecords<T>(uow)
                    .Where(x => x.HashOfTagData == hashOfTagData && (x.ITypeOfTag == null ? 0 : x.ITypeOfTag.Oid) == typeOid)
                    .First();
            }
            return newTag;
        }

        public T AddTagIfMissing<T, U>(ref IUnitOfWork uow, U tag, string desc,
            ITypeTag typeOfTag, IBaseTag parentTag, bool includeTagInTxtContentSearches, RummageHardCodedMasterTags primaryTagType)
            where T : ITagBaseTagWithData<U>
        {
            // This overload attaches no image and makes a non-primary tag; the caller decides whether
            // its text is looked for in the text of files.
            return AddTagIfMissing<T, U>(ref uow, tag, desc, typeOfTag, parentTag, null, includeTagInTxtContentSearches, false, primaryTagType);
        }

        /// <summary>
        /// True for text that makes a useful tag: not blank, longer than one character and not one
        /// of the common words.
        /// </summary>
        public bool VerifyTextIsSuitableForTag(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && text.Length > 1 && !commonWords.Contains(text, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The tags whose text is looked for in the text of files.
        /// </summary>
        public IQueryable<IBaseTag> GetTagsForFindingInTxtOfFiles(ref IUnitOfWork uow)
        {
            return repository.GetIQuerableListOfRecords<IBaseTag>(uow).Where(t => t.IncludeTagInTxtContentSearches);
        }

        #endregion

        #region Collections

        /// <summary>
        /// The collection with this name. When there is none and addIfMissing is set it is made,
        /// and committed too when commitChanges is set, so later look-ups find it.
        /// </summary>
        public ITagCollectionHeader GetTagCollectionHeaderAddIfMissing(ref IUnitOfWork uow, bool addIfMissing, bool commitChanges, string name, string desc)
        {
            ITagCollectionHeader header = repository.GetIQuerableListOfRecords<ITagCollectionHeader>(uow).Where(x => x.Name == name).FirstOrDefault();
            if (header == null && addIfMissing)
            {
                header = repository.CreateRecord<ITagCollectionHeader>(uow);
                header.Name = name;
                header.Description = desc;
                header.Save();
                if (commitChanges)
                {
                    uow.CommitChanges();
                }
            }
            return header;
        }

        /// <summary>
        /// The membership of the tag in the collection, made when it is not there yet. It is saved
        /// with the next commit of the unit of work.
        /// </summary>
        public ITagCollectionMember GetTagCollectionMemberAddIfMissing(ref IUnitOfWork uow, ITagCollectionHeader header, IBaseTag tag)
        {
            int headerOid = header.Oid;
            int tagOid = tag.Oid;
            ITagCollectionMember member = repository.GetIQuerableListOfRecords<ITagCollectionMember>(uow)
                .Where(x => x.ITagCollectionHeader != null && x.ITagCollectionHeader.Oid == headerOid && x.ITag != null && x.ITag.Oid == tagOid)
                .FirstOrDefault();
            if (member == null)
            {
                member = repository.CreateRecord<ITagCollectionMember>(uow);
                member.ITagCollectionHeader = header;
                member.ITag = tag;
                member.Save();
            }
            return member;
        }

        #endregion

        #region Work queues over FileImport

        /// <summary>
        /// Writes the files found by a scan into FileForAnalysis as possibly new files, in the form
        /// the FileLink copy in AnalyseFilesForChangesLogic gives the recorded files.
        /// </summary>
        /// <param name="filesToProcess">Per file: full path and name, name without extension,
        /// extension with its dot, last modified (UTC), created (UTC), size in bytes, folder</param>
        /// <param name="batchStartDateTime">Start of the scan batch</param>
        public void CreateFileForAnalysisRecords(ConcurrentBag<Tuple<string, string, string, DateTime, DateTime, long, string>> filesToProcess, DateTime batchStartDateTime)
        {
            string query = @"INSERT INTO FileForAnalysis ([FullFileNameForImport], [FileNameForImport], [FileExtensionForImport], [FilePathForImport], [LastModifiedDateOfFile], [CreatedDateOfFile], [FileSize], [BatchStartDateTime], [FileChangeState], [FileContentChanged], [DriveOrFolderNotScanned], [FileNotChanged], [FilePossiblyDeleted], [FileIsPossiblyNew], [FileOldName], [FileOldExtension], [FileOldFolder], [OptimisticLockField], [CreatedDateTime], [LastModifiedDatetime], [IsProcessed], [IsCompleted], [SQLQueryNumber]) VALUES (@full, @name, @ext, @folder, @modified, @created, @size, @dte, 0, 0, 0, 0, 0, 1, '', '', '', 0, @dte1, @dte1, 0, 0, 0)";
            string[] parameterNames = { "@full", "@name", "@ext", "@folder", "@modified", "@created", "@size", "@dte", "@dte1" };
            DateTime now = DateTime.UtcNow;
            using (IUnitOfWork uow = repository.GetNewUnitOfWork())
            {
                uow.BeginTransaction();
                foreach (Tuple<string, string, string, DateTime, DateTime, long, string> file in filesToProcess)
                {
                    // The full name is kept in upper case, as FileImport and FileLink keep it.
                    uow.ExecuteNonQuery(query, parameterNames, new object[]
                        {
                            file.Item1.ToUpper(), file.Item2, file.Item3, file.Item7, file.Item4, file.Item5, file.Item6, batchStartDateTime, now
                        });
                }
                uow.CommitTransaction();
            }
        }

        /// <summary>
        /// Files that failed up to twice are taken again on a queue's first call, after start-up
        /// or ResetCheckForFailures; later calls take only files that never failed, as the
        /// progress counts do.
        /// </summary>
        private static int FailuresAllowed(ref bool firstCall)
        {
            int failuresAllowed = firstCall ? 3 : 1;
            firstCall = false;
            return failuresAllowed;
        }

        /// <summary>
        /// Queued files not hashed yet, deleted files left out; at most 500, newest modified first.
        /// </summary>
        public IQueryable<IFileImport> FilesNeedingHashing(ref IUnitOfWork uow)
        {
            int failuresAllowed = FailuresAllowed(ref firstCallFilesNeedingHashing);
            return repository.GetIQuerableListOfRecords<IFileImport>(uow)
                .Where(t => t.HashOfFile == null && t.FailureCount < failuresAllowed
                    && t.IsCompleted == false && t.IsDeletedLANTENO == false && (int)t.FileChangeState != (int)EnumFileChangeState.NeedsReplaced)
                .OrderByDescending(x => x.LastModifiedDateOfFile)
                .Take(500);
        }

        /// <summary>
        /// Queued deleted files (state 3) not dealt with yet; at most 500.
        /// </summary>
        public IQueryable<IFileImport> FilesNeedingDeleting(ref IUnitOfWork uow)
        {
            return repository.GetIQuerableListOfRecords<IFileImport>(uow)
                .Where(t => (int)t.FileChangeState == (int)EnumFileChangeState.NeedsReplaced && t.IsCompleted == false && t.IsDeletedLANTENO == false)
                .Take(500);
        }

        /// <summary>
        /// Queued files not backed up yet that never failed; at most 500, newest modified first.
        /// </summary>
        public IQueryable<IFileImport> FilesNeedingBackingUp(ref IUnitOfWork uow)
        {
            return repository.GetIQuerableListOfRecords<IFileImport>(uow)
                .Where(t => t.BackedUpFile == null && t.FailureCount < 1
                    && t.IsCompleted == false && t.IsDeletedLANTENO == false && (int)t.FileChangeState != (int)EnumFileChangeState.NeedsReplaced)
                .OrderByDescending(x => x.LastModifiedDateOfFile)
                .Take(500);
        }

        /// <summary>
        /// Queued files with a file link whose extension and folder tags are not made yet; at most
        /// 500, newest modified first.
        /// </summary>
        public IQueryable<IFileImport> FilesNeedingBasicTagging(ref IUnitOfWork uow)
        {
            int failuresAllowed = FailuresAllowed(ref FirstCallFilesNeedingBasicTagging);
            return repository.GetIQuerableListOfRecords<IFileImport>(uow)
                .Where(t => t.DoneBasicSearchForTags == null && t.IFileLink != null && t.FailureCount < failuresAllowed
                    && t.IsCompleted == false && t.IsDeletedLANTENO == false && (int)t.FileChangeState != (int)EnumFileChangeState.NeedsReplaced)
                .OrderByDescending(x => x.LastModifiedDateOfFile)
                .Take(500);
        }

        /// <summary>
        /// Hashed files with a file link whose text is not in the index yet; at most 500, newest
        /// modified first.
        /// </summary>
        public IQueryable<IFileImport> FilesNeedingContentsIndexing(ref IUnitOfWork uow)
        {
            int failuresAllowed = FailuresAllowed(ref FirstCallFilesNeedingContentsIndexing);
            return repository.GetIQuerableListOfRecords<IFileImport>(uow)
                .Where(t => t.StoredInContentsInIndex == null && t.HashOfFile != null && t.IFileLink != null && t.FailureCount < failuresAllowed
                    && t.IsCompleted == false && t.IsDeletedLANTENO == false && (int)t.FileChangeState != (int)EnumFileChangeState.NeedsReplaced)
                .OrderByDescending(x => x.LastModifiedDateOfFile)
                .Take(500);
        }

        /// <summary>
        /// Queued files that went through every stage: file link, related tags, basic tags and
        /// text index; at most 500.
        /// </summary>
        public IQueryable<IFileImport> FileImportRecordsReadyForCleanUp(ref IUnitOfWork uow)
        {
            int failuresAllowed = FailuresAllowed(ref FirstCallFileImportRecordsReadyForCleanUp);
            return repository.GetIQuerableListOfRecords<IFileImport>(uow)
                .Where(t => t.DoneFileLink == true && t.CreatedRequiredSupportingRecords == true && t.DoneBasicSearchForTags == true
                    && t.StoredInContentsInIndex != null && t.FailureCount < failuresAllowed
                    && t.IsCompleted == false && t.IsDeletedLANTENO == false && (int)t.FileChangeState != (int)EnumFileChangeState.NeedsReplaced)
                .Take(500);
        }

        /// <summary>
        /// Queued files not finished yet.
        /// </summary>
        public IQueryable<IFileImport> FileImportRecordsNeedingSomeProcessing(ref IUnitOfWork uow)
        {
            return repository.GetIQuerableListOfRecords<IFileImport>(uow).Where(t => t.IsCompleted == false && t.IsDeletedLANTENO == false);
        }

        /// <summary>
        /// The next call of each queue takes files that failed up to twice again.
        /// </summary>
        public void ResetCheckForFailures()
        {
            firstCallFilesNeedingHashing = true;
            FirstCallFilesNeedingCompressing = true;
            FirstCallFilesNeedingNTFSLinkCreating = true;
            FirstCallFileImportRecordsReadyForCleanUp = true;
            FirstCallFilesNeedingFileLinkRecordAdding = true;
            FirstCallFilesNeedingBasicTagging = true;
            FirstCallFilesNeedingContentsIndexing = true;
            FirstCallFilesNeedingThumbNailsCreating = true;
        }

        #endregion
    }
}
