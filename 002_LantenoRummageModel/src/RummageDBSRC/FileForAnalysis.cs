using System;
using System.Linq;
using Lanteno.Rummage.Interfaces.Enums;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    // This is an interim file level recording point to record whether this file has been 
    // imported, changed\added\deleted and then add this file into the directory.  Also record
    // the difference, if it exists between the info from the input file in file presence and what's in the folder database now. 
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DeferredDeletion(false)]
    public class FileForAnalysis : BaseObj, IFileForAnalysis
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// MapInheritance ParentTable stores these fields in the parent's table, not in a table of
        /// their own. DeferredDeletion(false) makes Delete remove the row rather than only mark it.
        /// </summary>
        public FileForAnalysis(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Binds the object to Session.DefaultSession, so it can only be saved through that shared
        /// session.
        /// </summary>
        public FileForAnalysis()
            : base(Session.DefaultSession)
        {
        }

        public override void AfterConstruction()
        {
            // Keep the base call first so BaseObj can set its own defaults before any added here.
            base.AfterConstruction();
        }

        #region Properties

        #region TEMP ATTRIBUTES WHILE INTEGRAING TO THIRD PARTY ENVIRONMENT

        /// <summary>
        /// Explicit implementation, so interface callers get the typed PairedRecord without a
        /// second public member.
        /// </summary>
        IFileForAnalysis IFileForAnalysis.PairedRecord
        {
            get { return this.PairedRecord;}
            set
            {
                // Skips the cast and the setter when the same instance is assigned again. Null
                // passes through the cast and clears the pairing.
                if (!ReferenceEquals(value, this.PairedRecord))
                {
                    // The cast throws InvalidCastException if the value implements
                    // IFileForAnalysis but is not a FileForAnalysis.
                    this.PairedRecord = (FileForAnalysis) value;
                }
            }
        }

        /// <summary>
        /// Unlike PairedRecord this is a public member named after the interface, so it appears
        /// next to FileLink on the class itself.
        /// </summary>
        public IFileLink IFileLink
        {
            get { return this.FileLink; }
            set
            {
                if (!ReferenceEquals(value, this.FileLink))
                {
                    // Any IFileLink that is not a FileLink throws InvalidCastException here. Null
                    // clears the link.
                    this.FileLink = (FileLink) value;
                }
            }
        }

        #endregion TEMP ATTRIBUTES WHILE INTEGRAING TO THIRD PARTY ENVIRONMENT

        #region IMPLEMENT INTERFACE IFileForAnalysis
        /// <summary>
        /// For SQL queries so that we can see the progress in a multi-query evaluation on very large databases.
        /// </summary>
        public int SQLQueryNumber
        {
            get { return fSQLQueryNumber; }
            // SetPropertyValue raises a change notification only when the value differs. The name
            // string must match the property for XPO to track it.
            set { SetPropertyValue("SQLQueryNumber", ref fSQLQueryNumber, value); }
        }

        /// <summary>
        /// The full file name of the file with all the contents.
        /// </summary>
        [Size(600)]
        [DisplayName("Full File Name for import")]
        public string FullFileNameForImport
        {
            // Size(600) widens the column to 600 characters. Properties without a Size attribute
            // keep XPO's default string length of 100.
            get { return fFullFileNameForImport; }
            set { SetPropertyValue<string>("FullFileNameForImport", ref fFullFileNameForImport, value); }
        }

        /// <summary>
        /// The full file extension to the file name.
        /// </summary>
        [DisplayName("File Extension")]
        public string FileExtensionForImport
        {
            get { return fFileExtensionForImport; }
            set { SetPropertyValue<string>("FileExtensionForImport", ref fFileExtensionForImport, value); }
        }

        /// <summary>
        /// This is a field to record if the file has been changed between the last time this
        /// folder has been scanned.
        /// </summary>
        [DisplayName("File New\\Modified\\Deleted")]
        public EnumFileChangeState FileChangeState
        {
            get { return this.fFileChangeState; }
            set { this.SetPropertyValue<EnumFileChangeState>("FileChangeState", ref this.fFileChangeState, value); }
        }

        [DisplayName("File Name")]
        public string FileNameForImport
        {
            get { return fFileNameForImport; }
            set { SetPropertyValue("FileNameForImport", ref fFileNameForImport, value); }
        }

        /// <summary>
        /// Time when the file was created.  Alwasy stored as UTC.
        /// </summary>
        public DateTime CreatedDateOfFile
        {
            // The stored value is kept exactly as set and converted only on read. A value with
            // Kind Utc returns unchanged and Local is shifted by the machine's offset. Unspecified,
            // as a record read back from the database has it, is already UTC and only marked so.
            get { return fcreatedDateOfFile.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(fcreatedDateOfFile, DateTimeKind.Utc) : fcreatedDateOfFile.ToUniversalTime(); }
            set { SetPropertyValue<DateTime>("CreatedDateOfFile", ref fcreatedDateOfFile, value); }
        }

        /// <summary>
        /// Time when the file was last modified.  Always stored as UTC.
        /// </summary>
        public DateTime LastModifiedDateOfFile
        {
            // The same read-time conversion as CreatedDateOfFile. Comparing a raw local time with
            // this getter can be off by the local offset.
            get { return flastModifiedDateOfFile.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(flastModifiedDateOfFile, DateTimeKind.Utc) : flastModifiedDateOfFile.ToUniversalTime(); }
            set { SetPropertyValue<DateTime>("LastModifiedDateOfFile", ref flastModifiedDateOfFile, value); }
        }

        [DisplayName("File Size")]
        public long FileSize
        {
            get { return fFileSize; }
            // Size in bytes as a long, so files over 2 GB fit.
            set { SetPropertyValue<long>("FileSize", ref fFileSize, value); }
        }

        /// <summary>
        /// This is the file importe full path.   
        /// </summary>
        [Size(550)]
        [DisplayName("File Path")]
        public string FilePathForImport
        {
            // Size(550) is slightly narrower than FullFileNameForImport's 600, leaving room for
            // the file name on top of the path.
            get { return fFilePathForImport; }
            set { SetPropertyValue<string>("FilePathForImport", ref fFilePathForImport, value);}
        }

        /// <summary>
        /// Indicates when the import has actually been completed and sanctified by the database.
        /// When integrated into the database this should always be true since the import was required
        /// to confirm completion successfully before returning the record with the absotely right
        /// old and new file name, extension and folder to use in the merge processing.
        /// </summary>
        public bool IsCompleted
        {
            get { return fIsCompleted; }
            // Set once the import has confirmed completion. Merge processing relies on the old
            // name, extension and folder being final when this is true.
            set { SetPropertyValue<bool>("IsCompleted", ref fIsCompleted, value); }
        }

        /// <summary>
        /// Indicates that the File Comparison processing has successfully processed this record.
        /// By identifying comparison processing completion for a particular FileForImport we 
        /// can perform multiple comparison steps to reduce the time for the entire 
        /// to save too much time in the database but uesful # to know how to count records.
        /// 
        /// </summary>
        public bool IsProcessed
        {
            get { return fIsProcessed; }
            // Marks comparison as done for this record, so later comparison passes can select only
            // unprocessed rows.
            set { SetPropertyValue<bool>("IsProcessed", ref fIsProcessed, value); }
        }

        /// <summary>
        /// This should personally be named fileChanged however subversion has named it this and I'm trying to
        /// keep it as close to the original source as possible for maintenance.
        /// </summary>
        public bool FileContentChanged
        {
            get { return this.fFileContentChanged; }
            set { this.SetPropertyValue<bool>("FileContentChanged", ref this.fFileContentChanged, value); }
        }

        /// <summary>
        /// This really refers to the entire folder (if !displayContent) or individual files
        /// not being scanned because of an ACL or other error reading the contents of the file directory
        /// but not the file directory itself (else it's not in this batch).
        /// </summary>
        public bool DriveOrFolderNotScanned
        {
            // Set for records whose contents could not be read, such as on an ACL error. Such
            // records say nothing about change or deletion.
            get { return fDriveOrFolderNotScanned; }
            set { SetPropertyValue<bool>("DriveOrFolderNotScanned", ref fDriveOrFolderNotScanned, value); }
        }

        /// <summary>
        /// This is the setting for caluclated files that have not changed
        /// since the last time the subject folder has been scanned.
        /// </summary>
        public bool FileNotChanged
        {
            get { return this.fFileNotChanged; }
            set { this.SetPropertyValue<bool>("FileNotChanged", ref this.fFileNotChanged, value); }
        }

        /// <summary>
        /// Set when the file is in the directory but was not found in this scan. Comparison may
        /// later turn it into a move by pairing it with a possibly new record.
        /// </summary>
        public bool FilePossiblyDeleted
        {
            get { return this.fFilePossiblyDeleted; }
            set { this.SetPropertyValue<bool>("FilePossiblyDeleted", ref this.fFilePossiblyDeleted, value); }
        }

        /// <summary>
        /// True if the file has been created since the last time the folder was summarized.
        /// </summary>
        public bool FileIsPossiblyNew
        {
            // The counterpart of FilePossiblyDeleted. The two are matched on name, extension,
            // size, hash and dates to detect moves.
            get { return this.fFileIsPossiblyNew; }
            set { this.SetPropertyValue<bool>("FileIsPossiblyNew", ref this.fFileIsPossiblyNew, value); }
        }

        /// <summary>
        /// This is used to note that the file name has been changed if the file has made it through
        /// the file name---determination processing.
        /// </summary>
        public string FileOldName
        {
            get { return this.fFileOldName; }
            // Filled only after name determination finds a rename. It is read at the merge phase.
            set { this.SetPropertyValue<string>("FileOldName", ref this.fFileOldName, value); }
        }

        /// <summary>
        /// This is used to note that the file extension has been changed if the file has made it through
        /// the file name---determination processing.
        /// </summary>
        public string FileOldExtension
        {
            get { return this.fFileOldExtension; }
            set { this.SetPropertyValue<string>("FileOldExtension", ref this.fFileOldExtension, value); }
        }

        /// <summary>
        /// This is used to note that the file folder has been changed if the file has made it through
        /// the file name---determination processing.
        /// </summary>
        public string FileOldFolder
        {
            get { return this.fFileOldFolder; }
            set { this.SetPropertyValue<string>("FileOldFolder", ref this.fFileOldFolder, value); }
        }

        /// <summary>
        /// This field contains a paired record, if the two were found during comparison processing.  Ex. I might
        /// find a possibly-deleted record and later deteremine that it's a paired\moved record depending on the
        /// name\extension\size\hash\date-time created\sattributes.
        /// </summary>
        public FileForAnalysis PairedRecord
        {
            get { return this.fPairedRecord; }
            // A reference to another record of the same type. Pairing is not mirrored
            // automatically, so the other record's PairedRecord must be set separately if both
            // sides need it.
            set { this.SetPropertyValue<FileForAnalysis>("PairedRecord", ref this.fPairedRecord, value); }
        }

        /// <summary>
        /// This is set so that I can force a database update of redundant data
        /// to the FileLink.  I have to do this since users normally autorefresh 
        /// values in the UI but I don't always want to update the
        /// FileLink information and don't want to spend the effort in delegating
        /// specialized code instructing Lanteno.Utils.Data what to do.
        /// </summary>
        public DateTime BatchStartDateTime
        {
            // Converted to UTC on read, like the file dates. Writing it changes the record so the
            // FileLink data is saved again even when nothing else changed.
            get { return fBatchStartDateTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(fBatchStartDateTime, DateTimeKind.Utc) : fBatchStartDateTime.ToUniversalTime(); }
            set { SetPropertyValue<DateTime>("BatchStartDateTime", ref fBatchStartDateTime, value); }
        }

        [DisplayName("Previous Hash Of File")]
        public string PreviousHashOfFile
        {
            get { return this.fPreviousHashOfFile; }
            // The hash from the previous scan, kept to compare against the current content when
            // deciding FileContentChanged.
            set { this.SetPropertyValue<string>("PreviousHashOfFile", ref this.fPreviousHashOfFile, value); }
        }

        public string PreviousNTFSLinkFullNameAndPath
        {
            get { return this.fPreviousNTFSLinkFullNameAndPath; }
            set { this.SetPropertyValue<string>("PreviousNTFSLinkFullNameAndPath", ref this.fPreviousNTFSLinkFullNameAndPath, value); }
        }
        /// <summary>
        /// This is a reference to a single file that has been linked to another FileForImport entry.
        /// </summary>
        [DisplayName("FileLink")]
        public FileLink FileLink
        {
            get { return this.fFileLink; }
            // Assigning a different link replaces the reference only. The old FileLink object is
            // not deleted here.
            set { this.SetPropertyValue<FileLink>("FileLink", ref this.fFileLink, value); }
        }

        #endregion IMPLEMENT INTERFACE IFileForAnalysis

        #endregion Properties

        #region Internal Implementation
        // For evaluation in very large SQL databases that might be causing a timeout
        private int fSQLQueryNumber;

        private string fFullFileNameForImport;
        private string fFileExtensionForImport;

        // This is a field to record if the file has been changed between the last time this
        // folder has been scanned.
        private EnumFileChangeState fFileChangeState;

        private string fFileNameForImport;
        private DateTime fcreatedDateOfFile;
        private DateTime flastModifiedDateOfFile;
        private long fFileSize;
        private string fFilePathForImport;
        private bool fIsCompleted;
        private bool fIsProcessed;

        // This should be named fileChanged but subversion names it WasModified and so
        // for consistency I'm keeping it the same.
        private bool fFileContentChanged;

        // This really refers to the entire folder (if !displayContent) or individual files
        // not being scanned because of an ACL or other error reading the contents of the file directory
        // but not the file directory itself (else it's not in this batch).
        private bool fDriveOrFolderNotScanned;

        // For files that were saved with the exact same date\time and attributes (including size) during
        // the last time the subject folder has been scanned.
        private bool fFileNotChanged;

        // This file was found when the folder was scanned but this is not the file directory that was scanned.
        private bool fFilePossiblyDeleted;

        // The result is a created condition, file with this name found in the scanned folder but not in the file directory.
        private bool fFileIsPossiblyNew;

        // This field contains the previous file name that will be merged into the file directory at the merge phase..
        private string fFileOldName;

        // This field contains the previous file extension that will be merged into the file directory at the merge phase..
        private string fFileOldExtension;

        // This field contains the previous file folder that will be merged into the file directory at the merge phase..
        private string fFileOldFolder;

        // This field contains the previous paired record that will be merged into the file directory at the merge phase..
        private FileForAnalysis fPairedRecord;
        private DateTime fBatchStartDateTime;
        private string fPreviousHashOfFile;
        private string fPreviousNTFSLinkFullNameAndPath;
        private FileLink fFileLink;

        #endregion Internal Implementation

        #region IBaseObj Members
        /// <summary>
        /// Explicit forwards to the XPO base members, so interface consumers see persistence state
        /// without a reference to XPO.
        /// </summary>
        bool IBaseObj.IsDeleted
        {
            get { return this.IsDeleted; }
        }

        /// <summary>
        /// The setter lets interface callers assign the key. Changing Oid on a saved record changes
        /// which row it maps to.
        /// </summary>
        int ISimpleBaseObj.Oid
        {
            get { return this.Oid; }
            set { this.Oid = value; }
        }
        bool IBaseObj.IsLoading
        {
            // True while XPO is populating the object from the database. Setters may use it to
            // skip side effects during loading.
            get { return this.IsLoading; }
        }

        #endregion
    }
}
