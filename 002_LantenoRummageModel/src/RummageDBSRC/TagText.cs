using System.Linq;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored tag holding text: a word or phrase, a file extension, a folder name, a name.
    /// </summary>
    public class TagText : BaseTag, ITagText
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagText(Session session)
            : base(session)
        {
        }

        #region Properties
        /// <summary>
        /// The text; setting it also sets HashOfTagData, the text in upper case.
        /// </summary>
        public string TagData
        {
            get { return fTagData; }
            set
            {
                if (SetPropertyValue("TagData", ref fTagData, value) && !IsLoading)
                {
                    HashOfTagData = Hashing.GetHashOfDataInTag(value, false);
                }
            }
        }

        public override string TagAsTxt
        {
            get { return TagData; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Links the tag to every captured file whose indexed text holds the tag's words in order
        /// and that is not linked to it yet, then commits the unit of work.
        /// </summary>
        public void RetrospectiveTag(IIndexSearcher indexSearcher, IUnitOfWork unitOfWork)
        {
            IUnitOfWork uow = unitOfWork ?? UnitOfWork;
            if (string.IsNullOrWhiteSpace(TagData))
            {
                return;
            }
            TagText tag = uow.GetObjectByKey<TagText>(Oid);
            foreach (string fileHash in indexSearcher.FileSearch(TagData, true).Distinct().Where(h => indexSearcher.DoesFileContainTag(h, TagData)))
            {
                foreach (int fileOid in OidsFromSql("select group_concat(OID) from FileLink where FileHash = @p0 and GCRecord is null"
                                                    + " and OID not in (select FileToBeAssociatedWith from FileTagAssociation where AssociatedTag = @p1)", fileHash, Oid))
                {
                    FileTagAssociation association = new FileTagAssociation((Session)uow);
                    association.AssociatedTag = tag;
                    association.FileToBeAssociatedWith = uow.GetObjectByKey<FileLink>(fileOid);
                    association.Save();
                }
            }
            uow.CommitChanges();
        }
        #endregion

        #region Internal Implementation
        private string fTagData;
        #endregion
    }
}
