using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored link to a file. It has no table of its own: each kind of link keeps the
    /// FileToBeAssociatedWith column in its own table.
    /// </summary>
    [NonPersistent]
    public class TagAssociation : BaseObj, ITagAssociation
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagAssociation(Session session)
            : base(session)
        {
        }

        #region Properties
        /// <summary>
        /// The file.
        /// </summary>
        public FileLink FileToBeAssociatedWith
        {
            get { return fFileToBeAssociatedWith; }
            set { SetPropertyValue("FileToBeAssociatedWith", ref fFileToBeAssociatedWith, value); }
        }
        #endregion

        #region Internal Implementation
        private FileLink fFileToBeAssociatedWith;
        #endregion
    }
}
