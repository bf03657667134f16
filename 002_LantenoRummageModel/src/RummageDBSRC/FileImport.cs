using System;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A file queued for capture: one row of the FileImport table, which records how far the file
    /// got through the capture stages. Raw SQL fills and reads the table by these column names.
    /// </summary>
    public class FileImport : BaseObj, IFileImport
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public FileImport(Session session)
            : base(session)
        {
        }

        #region Properties
        /// <summary>
        /// Full path and name of the file, upper case.
        /// </summary>
        public string FullFileNameForImport
        {
            get { return fFullFileNameForImport; }
            set { SetPropertyValue("FullFileNameForImport", ref fFullFileNameForImport, value); }
        }

        /// <summary>
        /// Full path and name of the copy the stages work on.
        /// </summary>
        public string FullFileNameToUseDuringProcessing
        {
            get { return fFullFileNameToUseDuringProcessing; }
            set { SetPropertyValue("FullFileNameToUseDuringProcessing", ref fFullFileNameToUseDuringProcessing, value); }
        }

        /// <summary>
        /// Name of the file.
        /// </summary>
        public string FileNameForImport
        {
            get { return fFileNameForImport; }
            set { SetPropertyValue("FileNameForImport", ref fFileNameForImport, value); }
        }

        /// <summary>
        /// Folder of the file.
        /// </summary>
        public string FilePathForImport
        {
            get { return fFilePathForImport; }
            set { SetPropertyValue("FilePathForImport", ref fFilePathForImport, value); }
        }

        /// <summary>
        /// Extension of the file.
        /// </summary>
        public string FileExtensionForImport
        {
            get { return fFileExtensionForImport; }
            set { SetPropertyValue("FileExtensionForImport", ref fFileExtensionForImport, value); }
        }

        /// <summary>
        /// Size of the file in bytes.
        /// </summary>
        public long FileSize
        {
            get { return fFileSize; }
            set { SetPropertyValue("FileSize", ref fFileSize, value); }
        }

        /// <summary>
        /// When the file was created.
        /// </summary>
        public DateTime CreatedDateOfFile
        {
            get { return fCreatedDateOfFile; }
            set { SetPropertyValue("CreatedDateOfFile", ref fCreatedDateOfFile, value); }
        }

        /// <summary>
        /// When the file was last modified.
        /// </summary>
        public DateTime LastModifiedDateOfFile
        {
            get { return fLastModifiedDateOfFile; }
            set { SetPropertyValue("LastModifiedDateOfFile", ref fLastModifiedDateOfFile, value); }
        }

        /// <summary>
        /// Hash of the contents of the file.
        /// </summary>
        public string HashOfFile
        {
            get { return fHashOfFile; }
            set { SetPropertyValue("HashOfFile", ref fHashOfFile, value); }
        }

        /// <summary>
        /// Hash of the contents before the change.
        /// </summary>
        public string PreviousHashOfFile
        {
            get { return fPreviousHashOfFile; }
            set { SetPropertyValue("PreviousHashOfFile", ref fPreviousHashOfFile, value); }
        }

        /// <summary>
        /// Full path and name of the NTFS link to the file.
        /// </summary>
        public string NTFSLinkFullNameAndPath
        {
            get { return fNTFSLinkFullNameAndPath; }
            set { SetPropertyValue("NTFSLinkFullNameAndPath", ref fNTFSLinkFullNameAndPath, value); }
        }

        /// <summary>
        /// Full path and name of the NTFS link before the change.
        /// </summary>
        public string PreviousNTFSLinkFullNameAndPath
        {
            get { return fPreviousNTFSLinkFullNameAndPath; }
            set { SetPropertyValue("PreviousNTFSLinkFullNameAndPath", ref fPreviousNTFSLinkFullNameAndPath, value); }
        }

        /// <summary>
        /// Name of the file before the change.
        /// </summary>
        public string FileOldName
        {
            get { return fFileOldName; }
            set { SetPropertyValue("FileOldName", ref fFileOldName, value); }
        }

        /// <summary>
        /// Folder of the file before the change.
        /// </summary>
        public string FileOldFolder
        {
            get { return fFileOldFolder; }
            set { SetPropertyValue("FileOldFolder", ref fFileOldFolder, value); }
        }

        /// <summary>
        /// Extension of the file before the change.
        /// </summary>
        public string FileOldExtension
        {
            get { return fFileOldExtension; }
            set { SetPropertyValue("FileOldExtension", ref fFileOldExtension, value); }
        }

        /// <summary>
        /// Did the contents change?
        /// </summary>
        public bool FileContentChanged
        {
            get { return fFileContentChanged; }
            set { SetPropertyValue("FileContentChanged", ref fFileContentChanged, value); }
        }

        /// <summary>
        /// The stored record of the file.
        /// </summary>
        public FileLink FileLink
        {
            get { return fFileLink; }
            set { SetPropertyValue("FileLink", ref fFileLink, value); }
        }

        public IFileLink IFileLink
        {
            get { return FileLink; }
            set
            {
                if (!ReferenceEquals(value, FileLink))
                {
                    FileLink = (FileLink)value;
                }
            }
        }

        /// <summary>
        /// Start of the scan batch that queued the file.
        /// </summary>
        public DateTime BatchStartDateTime
        {
            get { return fBatchStartDateTime; }
            set { SetPropertyValue("BatchStartDateTime", ref fBatchStartDateTime, value); }
        }

        /// <summary>
        /// What happened to the file since the last scan (1 new, 2 changed, 3 deleted).
        /// </summary>
        public EnumFileChangeState FileChangeState
        {
            get { return fFileChangeState; }
            set { SetPropertyValue("FileChangeState", ref fFileChangeState, value); }
        }

        /// <summary>
        /// Has the NTFS link been made?
        /// </summary>
        public bool? CreatedNTFSLink
        {
            get { return fCreatedNTFSLink; }
            set { SetPropertyValue("CreatedNTFSLink", ref fCreatedNTFSLink, value); }
        }

        /// <summary>
        /// Has the file link been made or updated? Raw SQL reads it as the FileLinkConnected column.
        /// </summary>
        [Persistent("FileLinkConnected")]
        public bool? DoneFileLink
        {
            get { return fDoneFileLink; }
            set { SetPropertyValue("DoneFileLink", ref fDoneFileLink, value); }
        }

        /// <summary>
        /// Has the file been backed up?
        /// </summary>
        public bool? BackedUpFile
        {
            get { return fBackedUpFile; }
            set { SetPropertyValue("BackedUpFile", ref fBackedUpFile, value); }
        }

        /// <summary>
        /// Has the file been compressed?
        /// </summary>
        public bool? CompressedFile
        {
            get { return fCompressedFile; }
            set { SetPropertyValue("CompressedFile", ref fCompressedFile, value); }
        }

        /// <summary>
        /// Has the file been tagged?
        /// </summary>
        public bool? DoneBasicSearchForTags
        {
            get { return fDoneBasicSearchForTags; }
            set { SetPropertyValue("DoneBasicSearchForTags", ref fDoneBasicSearchForTags, value); }
        }

        /// <summary>
        /// Have the contents gone into the text index?
        /// </summary>
        public bool? StoredInContentsInIndex
        {
            get { return fStoredInContentsInIndex; }
            set { SetPropertyValue("StoredInContentsInIndex", ref fStoredInContentsInIndex, value); }
        }

        /// <summary>
        /// Have the related tags been made?
        /// </summary>
        public bool? CreatedRequiredSupportingRecords
        {
            get { return fCreatedRequiredSupportingRecords; }
            set { SetPropertyValue("CreatedRequiredSupportingRecords", ref fCreatedRequiredSupportingRecords, value); }
        }

        /// <summary>
        /// Has the thumbnail been made and linked?
        /// </summary>
        public bool? CreatedAndConnectedThumbnail
        {
            get { return fCreatedAndConnectedThumbnail; }
            set { SetPropertyValue("CreatedAndConnectedThumbnail", ref fCreatedAndConnectedThumbnail, value); }
        }

        /// <summary>
        /// Has the file gone through every stage?
        /// </summary>
        public bool? IsCompleted
        {
            get { return fIsCompleted; }
            set { SetPropertyValue("IsCompleted", ref fIsCompleted, value); }
        }

        /// <summary>
        /// Has the row been retired?
        /// </summary>
        public bool? IsDeletedLANTENO
        {
            get { return fIsDeletedLANTENO; }
            set { SetPropertyValue("IsDeletedLANTENO", ref fIsDeletedLANTENO, value); }
        }

        /// <summary>
        /// How many times a stage failed on the file.
        /// </summary>
        public int FailureCount
        {
            get { return fFailureCount; }
            set { SetPropertyValue("FailureCount", ref fFailureCount, value); }
        }
        #endregion

        #region Internal Implementation
        private string fFullFileNameForImport;
        private string fFullFileNameToUseDuringProcessing;
        private string fFileNameForImport;
        private string fFilePathForImport;
        private string fFileExtensionForImport;
        private long fFileSize;
        private DateTime fCreatedDateOfFile;
        private DateTime fLastModifiedDateOfFile;
        private string fHashOfFile;
        private string fPreviousHashOfFile;
        private string fNTFSLinkFullNameAndPath;
        private string fPreviousNTFSLinkFullNameAndPath;
        private string fFileOldName;
        private string fFileOldFolder;
        private string fFileOldExtension;
        private bool fFileContentChanged;
        private FileLink fFileLink;
        private DateTime fBatchStartDateTime;
        private EnumFileChangeState fFileChangeState;
        private bool? fCreatedNTFSLink;
        private bool? fDoneFileLink;
        private bool? fBackedUpFile;
        private bool? fCompressedFile;
        private bool? fDoneBasicSearchForTags;
        private bool? fStoredInContentsInIndex;
        private bool? fCreatedRequiredSupportingRecords;
        private bool? fCreatedAndConnectedThumbnail;
        private bool? fIsCompleted;
        private bool? fIsDeletedLANTENO;
        private int fFailureCount;
        #endregion
    }
}
