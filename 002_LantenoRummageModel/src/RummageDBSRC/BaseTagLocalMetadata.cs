using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// Stored data of a tag kept on this machine only.
    /// </summary>
    public class BaseTagLocalMetadata : BaseObj, IBaseTagLocalMetadata
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public BaseTagLocalMetadata(Session session)
            : base(session)
        {
        }
    }
}
