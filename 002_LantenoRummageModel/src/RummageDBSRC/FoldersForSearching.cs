using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored folder to search.
    /// </summary>
    public class FoldersForSearching : BaseObj, IFoldersForSearching
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public FoldersForSearching(Session session)
            : base(session)
        {
        }
    }
}
