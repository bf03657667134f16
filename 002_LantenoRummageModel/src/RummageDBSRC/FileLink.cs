using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// The stored record of a captured file. Its full path is unique among the records not
    /// deleted; the tags linked to it are FileTagAssociation rows.
    /// </summary>
    public class FileLink : BaseObj, IFileLink, IDefaultAction
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public FileLink(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Binds the object to Session.DefaultSession.
        /// </summary>
        public FileLink()
        {
        }

        #region Properties
        /// <summary>
        /// Folder of the file.
        /// </summary>
        public string OriginalFileLocation
        {
            get { return fOriginalFileLocation; }
            set { SetPropertyValue("OriginalFileLocation", ref fOriginalFileLocation, value); }
        }

        /// <summary>
        /// Name of the file.
        /// </summary>
        public string OriginalName
        {
            get { return fOriginalName; }
            set { SetPropertyValue("OriginalName", ref fOriginalName, value); }
        }

        /// <summary>
        /// Extension of the file.
        /// </summary>
        public string OriginalExtension
        {
            get { return fOriginalExtension; }
            set { SetPropertyValue("OriginalExtension", ref fOriginalExtension, value); }
        }

        /// <summary>
        /// Full path and name of the file.
        /// </summary>
        [Indexed(Unique = true)]
        public string FileFullPathAndNameInUCase
        {
            get { return fFileFullPathAndNameInUCase; }
            set { SetPropertyValue("FileFullPathAndNameInUCase", ref fFileFullPathAndNameInUCase, value); }
        }

        /// <summary>
        /// Hash of the contents of the file; the text index and raw SQL find files by it.
        /// </summary>
        [Indexed]
        public string FileHash
        {
            get { return fFileHash; }
            set { SetPropertyValue("FileHash", ref fFileHash, value); }
        }

        public string NTFSLinkFullNameAndPath
        {
            get { return fNTFSLinkFullNameAndPath; }
            set { SetPropertyValue("NTFSLinkFullNameAndPath", ref fNTFSLinkFullNameAndPath, value); }
        }

        public long FileSize
        {
            get { return fFileSize; }
            set { SetPropertyValue("FileSize", ref fFileSize, value); }
        }

        public DateTime FileCreatedDate
        {
            get { return fFileCreatedDate; }
            set { SetPropertyValue("FileCreatedDate", ref fFileCreatedDate, value); }
        }

        public DateTime FileLastModifiedDate
        {
            get { return fFileLastModifiedDate; }
            set { SetPropertyValue("FileLastModifiedDate", ref fFileLastModifiedDate, value); }
        }

        /// <summary>
        /// The extension tag of the file.
        /// </summary>
        public TagText TagForType
        {
            get { return fTagForType; }
            set { SetPropertyValue("TagForType", ref fTagForType, value); }
        }

        public ITagText ITagForType
        {
            get { return TagForType; }
            set
            {
                if (!ReferenceEquals(value, TagForType))
                {
                    TagForType = (TagText)value;
                }
            }
        }

        /// <summary>
        /// The file itself, at its full path; null when the record has no path.
        /// </summary>
        public FileInfo ActualFile
        {
            get { return string.IsNullOrEmpty(FileFullPathAndNameInUCase) ? null : new FileInfo(FileFullPathAndNameInUCase); }
        }

        /// <summary>
        /// The tags linked to the file, as objects of the file's unit of work.
        /// </summary>
        public IQueryable<IBaseTag> LinkedTags
        {
            get
            {
                return OidsFromSql("select group_concat(AssociatedTag) from FileTagAssociation where FileToBeAssociatedWith = @p0", Oid)
                    .Select(oid => Session.GetObjectByKey<BaseTag>(oid)).Where(tag => tag != null).ToList().AsQueryable();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Deletes the links between the file and the tag; they go with the unit of work's commit.
        /// </summary>
        public void RemoveLinkedTag(IBaseTag tag)
        {
            foreach (int oid in OidsFromSql("select group_concat(OID) from FileTagAssociation where FileToBeAssociatedWith = @p0 and AssociatedTag = @p1", Oid, tag.Oid))
            {
                FileTagAssociation association = Session.GetObjectByKey<FileTagAssociation>(oid);
                if (association != null)
                {
                    association.Delete();
                }
            }
        }

        /// <summary>
        /// Opens the file with the program Windows associates with it; false when the file is
        /// not there. A file type with no program gives a Win32Exception.
        /// </summary>
        public bool DoDefaultAction()
        {
            FileInfo file = ActualFile;
            if (file == null || !file.Exists)
            {
                return false;
            }
            Process.Start(file.FullName);
            return true;
        }
        #endregion

        #region Internal Implementation
        private string fOriginalFileLocation;
        private string fOriginalName;
        private string fOriginalExtension;
        private string fFileFullPathAndNameInUCase;
        private string fFileHash;
        private string fNTFSLinkFullNameAndPath;
        private long fFileSize;
        private DateTime fFileCreatedDate;
        private DateTime fFileLastModifiedDate;
        private TagText fTagForType;
        #endregion
    }
}
