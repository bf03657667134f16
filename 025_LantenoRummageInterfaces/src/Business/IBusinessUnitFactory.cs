using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Business
{
    /// <summary>
    /// The business rules of Rummage: finds or makes tags, tag types and images, and gives the
    /// work queues of the capture stages over the FileImport table
    /// </summary>
    public interface IBusinessUnitFactory
    {
        #region Progress

        /// <summary>
        /// The progress service the counts go to
        /// </summary>
        IRummageProgress StatusManager { get; }

        #endregion

        #region Tags

        /// <summary>
        /// Get the hard coded master tag, making it if it is not there yet
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <param name="masterTag">Which master tag</param>
        /// <returns>The master tag</returns>
        IBaseTag GetHardCodedMasterTagAddIfMissing(ref IUnitOfWork uow, RummageHardCodedMasterTags masterTag);

        /// <summary>
        /// Get the tag type of the master tags, making it if it is not there yet
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The tag type</returns>
        ITypeTag GetMasterTagTypeAddIfMissing(ref IUnitOfWork uow);

        /// <summary>
        /// Get the hard coded tag type, making it if it is not there yet
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <param name="tagType">Which tag type</param>
        /// <returns>The tag type</returns>
        ITypeTag GetHardCodedTagTypeAddIfMissing(ref IUnitOfWork uow, RummageHardCodedTagTypes tagType);

        /// <summary>
        /// Make the tags that are worked out rather than stored (the date groups under the Date master tag)
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        void SetupDynamicData(ref IUnitOfWork uow);

        /// <summary>
        /// Get the tag of a file extension and the tags of the groups it belongs to, making any that are missing
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <param name="extension">The file extension</param>
        /// <param name="fullPathAndNameOfFile">A file with this extension to take the icon from, or null</param>
        /// <returns>The extension tag first, then the group tags</returns>
        List<ITagText> AddFileExtTagsIfMissing(ref IUnitOfWork uow, string extension, string fullPathAndNameOfFile);

        /// <summary>
        /// Get the tag holding this data, making it if it is not there yet
        /// </summary>
        /// <typeparam name="T">Type of tag</typeparam>
        /// <typeparam name="U">Type of the data in the tag</typeparam>
        /// <param name="uow">Unit of work to work in</param>
        /// <param name="tag">The data of the tag</param>
        /// <param name="desc">Description of the tag</param>
        /// <param name="typeOfTag">Type of the tag</param>
        /// <param name="parentTag">Parent of the tag</param>
        /// <param name="primaryTag">Is it a primary tag?</param>
        /// <param name="primaryTagType">The master tag it comes under</param>
        /// <returns>The tag</returns>
        T AddTagIfMissing<T, U>(ref IUnitOfWork uow, U tag, string desc, ITypeTag typeOfTag, IBaseTag parentTag, bool primaryTag, RummageHardCodedMasterTags primaryTagType)
            where T : ITagBaseTagWithData<U>;

        /// <summary>
        /// Get the tags whose text is looked for in the text of files
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The tags</returns>
        IQueryable<IBaseTag> GetTagsForFindingInTxtOfFiles(ref IUnitOfWork uow);

        /// <summary>
        /// File a contact's names as people tags, grouped in one collection named by the full name
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <param name="person">The contact</param>
        void AddIContactToPeopleAndProducePersonGrp(ref IUnitOfWork uow, IContact person);

        #endregion

        #region Images

        /// <summary>
        /// Get the image with this data, storing it if it is not there yet
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <param name="imageData">The image</param>
        /// <param name="name">Name of the image</param>
        /// <returns>The image record</returns>
        IAssociatedImage GetAssociatedImageAddIfMissing(ref IUnitOfWork uow, byte[] imageData, string name);

        #endregion

        #region Work queues

        /// <summary>
        /// Queue the files found by a folder scan in FileForAnalysis as possibly new files
        /// </summary>
        /// <param name="filesToProcess">The files found</param>
        /// <param name="batchStartDateTime">Start of the scan batch</param>
        void CreateFileForAnalysisRecords(ConcurrentBag<Tuple<string, string, string, DateTime, DateTime, long, string>> filesToProcess, DateTime batchStartDateTime);

        /// <summary>
        /// Queue a file found in a scan as a new file in FileImport
        /// </summary>
        /// <param name="fileNameWithPath">Full path and name of the file</param>
        /// <param name="fullFileNameForCompare">Full path and name the file is compared by</param>
        /// <param name="batchStartDateTime">Start of the scan batch</param>
        /// <returns>false when the file was queued already</returns>
        bool GetAssociatedFileForImportAddIfMissing(string fileNameWithPath, string fullFileNameForCompare, DateTime batchStartDateTime);

        /// <summary>
        /// Imported files still to be hashed
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The files</returns>
        IQueryable<IFileImport> FilesNeedingHashing(ref IUnitOfWork uow);

        /// <summary>
        /// Imported files still to be deleted
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The files</returns>
        IQueryable<IFileImport> FilesNeedingDeleting(ref IUnitOfWork uow);

        /// <summary>
        /// Imported files still to be backed up
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The files</returns>
        IQueryable<IFileImport> FilesNeedingBackingUp(ref IUnitOfWork uow);

        /// <summary>
        /// Imported files whose file link is still to be made or updated
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The files</returns>
        IQueryable<IFileImport> FilesNeedingFileLinkRecordAddingOrUpdating(ref IUnitOfWork uow);

        /// <summary>
        /// Imported files still to be tagged
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The files</returns>
        IQueryable<IFileImport> FilesNeedingBasicTagging(ref IUnitOfWork uow);

        /// <summary>
        /// Imported files whose contents are still to be put into the text index
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The files</returns>
        IQueryable<IFileImport> FilesNeedingContentsIndexing(ref IUnitOfWork uow);

        /// <summary>
        /// Imported files of the oldest unfinished batch still needing their related tags
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <param name="batchDateTime">Set to the start of that batch</param>
        /// <returns>The files, or null when no batch is unfinished</returns>
        IQueryable<IFileImport> FilesNeedingRelatedTagsCreating(ref IUnitOfWork uow, ref DateTime batchDateTime);

        /// <summary>
        /// Imported files that went through every stage and can be cleaned up
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The files</returns>
        IQueryable<IFileImport> FileImportRecordsReadyForCleanUp(ref IUnitOfWork uow);

        /// <summary>
        /// A line of text giving the files still waiting in each stage
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The text</returns>
        string DetailOfFileImportRecordsStillNeedingSomeProcessing(ref IUnitOfWork uow);

        /// <summary>
        /// How much work is still waiting in all the stages
        /// </summary>
        /// <param name="uow">Unit of work to work in</param>
        /// <returns>The count</returns>
        int FileImportRecordsStillNeedingSomeProcessing(ref IUnitOfWork uow);

        /// <summary>
        /// Let files that failed before be picked up again
        /// </summary>
        void ResetCheckForFailures();

        #endregion
    }
}
