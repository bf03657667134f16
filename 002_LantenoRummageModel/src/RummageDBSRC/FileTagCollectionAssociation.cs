using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored link between a file and a tag collection.
    /// </summary>
    public class FileTagCollectionAssociation : TagAssociation, IFileTagCollectionAssociation
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public FileTagCollectionAssociation(Session session)
            : base(session)
        {
        }
    }
}
