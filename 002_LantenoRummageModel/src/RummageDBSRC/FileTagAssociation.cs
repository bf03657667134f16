using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored link between a file and a tag; a tag is linked to a file once. Raw SQL counts and
    /// joins these rows without looking at GCRecord, so a deleted link is removed at once.
    /// </summary>
    [DeferredDeletion(false)]
    public class FileTagAssociation : TagAssociation, IFileTagAssociation
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public FileTagAssociation(Session session)
            : base(session)
        {
        }

        #region Properties
        /// <summary>
        /// The tag.
        /// </summary>
        [Indexed("FileToBeAssociatedWith", Unique = true)]
        public BaseTag AssociatedTag
        {
            get { return fAssociatedTag; }
            set { SetPropertyValue("AssociatedTag", ref fAssociatedTag, value); }
        }

        public IBaseTag IAssociatedTag
        {
            get { return AssociatedTag; }
            set
            {
                if (!ReferenceEquals(value, AssociatedTag))
                {
                    AssociatedTag = (BaseTag)value;
                }
            }
        }

        public ISimpleFileLink IFileToBeAssociatedWith
        {
            get { return FileToBeAssociatedWith; }
            set
            {
                if (!ReferenceEquals(value, FileToBeAssociatedWith))
                {
                    FileToBeAssociatedWith = (FileLink)value;
                }
            }
        }
        #endregion

        #region Internal Implementation
        private BaseTag fAssociatedTag;
        #endregion
    }
}
