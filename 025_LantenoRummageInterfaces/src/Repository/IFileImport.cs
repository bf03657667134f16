using System;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A file queued for capture: one row of the FileImport table, which records how far the file
    /// got through the capture stages
    /// </summary>
    public interface IFileImport : IBaseObj
    {
        #region The file

        /// <summary>
        /// Full path and name of the file, upper case
        /// </summary>
        string FullFileNameForImport { get; set; }

        /// <summary>
        /// Full path and name of the copy the stages work on
        /// </summary>
        string FullFileNameToUseDuringProcessing { get; set; }

        /// <summary>
        /// Name of the file
        /// </summary>
        string FileNameForImport { get; set; }

        /// <summary>
        /// Folder of the file
        /// </summary>
        string FilePathForImport { get; set; }

        /// <summary>
        /// Extension of the file
        /// </summary>
        string FileExtensionForImport { get; set; }

        /// <summary>
        /// Size of the file in bytes
        /// </summary>
        long FileSize { get; set; }

        /// <summary>
        /// When the file was created
        /// </summary>
        DateTime CreatedDateOfFile { get; set; }

        /// <summary>
        /// When the file was last modified
        /// </summary>
        DateTime LastModifiedDateOfFile { get; set; }

        /// <summary>
        /// Hash of the contents of the file
        /// </summary>
        string HashOfFile { get; set; }

        /// <summary>
        /// Hash of the contents before the change
        /// </summary>
        string PreviousHashOfFile { get; }

        /// <summary>
        /// Full path and name of the NTFS link to the file
        /// </summary>
        string NTFSLinkFullNameAndPath { get; }

        /// <summary>
        /// Full path and name of the NTFS link before the change
        /// </summary>
        string PreviousNTFSLinkFullNameAndPath { get; }

        /// <summary>
        /// Folder of the file before the change
        /// </summary>
        string FileOldFolder { get; }

        /// <summary>
        /// Extension of the file before the change
        /// </summary>
        string FileOldExtension { get; }

        /// <summary>
        /// The stored record of the file
        /// </summary>
        IFileLink IFileLink { get; set; }

        #endregion

        #region Progress through the stages

        /// <summary>
        /// Start of the scan batch that queued the file
        /// </summary>
        DateTime BatchStartDateTime { get; set; }

        /// <summary>
        /// What happened to the file since the last scan
        /// </summary>
        EnumFileChangeState FileChangeState { get; set; }

        /// <summary>
        /// Has the NTFS link been made?
        /// </summary>
        bool? CreatedNTFSLink { get; set; }

        /// <summary>
        /// Has the file link been made or updated?
        /// </summary>
        bool? DoneFileLink { get; set; }

        /// <summary>
        /// Has the file been backed up?
        /// </summary>
        bool? BackedUpFile { get; set; }

        /// <summary>
        /// Has the file been compressed?
        /// </summary>
        bool? CompressedFile { get; set; }

        /// <summary>
        /// Has the file been tagged?
        /// </summary>
        bool? DoneBasicSearchForTags { get; set; }

        /// <summary>
        /// Have the contents gone into the text index?
        /// </summary>
        bool? StoredInContentsInIndex { get; set; }

        /// <summary>
        /// Have the related tags been made?
        /// </summary>
        bool? CreatedRequiredSupportingRecords { get; }

        /// <summary>
        /// Has the thumbnail been made and linked?
        /// </summary>
        bool? CreatedAndConnectedThumbnail { get; }

        /// <summary>
        /// Has the file gone through every stage?
        /// </summary>
        bool? IsCompleted { get; set; }

        /// <summary>
        /// Has the row been retired?
        /// </summary>
        bool? IsDeletedLANTENO { get; set; }

        /// <summary>
        /// How many times a stage failed on the file
        /// </summary>
        int FailureCount { get; set; }

        #endregion
    }
}
