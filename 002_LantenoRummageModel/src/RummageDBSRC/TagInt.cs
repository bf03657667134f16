using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored tag holding a whole number.
    /// </summary>
    public class TagInt : BaseTag, ITagInt
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagInt(Session session)
            : base(session)
        {
        }
    }
}
