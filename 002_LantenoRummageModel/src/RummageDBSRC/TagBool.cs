using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored tag holding a yes/no value.
    /// </summary>
    public class TagBool : BaseTag, ITagBool
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagBool(Session session)
            : base(session)
        {
        }
    }
}
