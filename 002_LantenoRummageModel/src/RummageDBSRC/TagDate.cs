using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored tag holding a date.
    /// </summary>
    public class TagDate : BaseTag, ITagDate
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagDate(Session session)
            : base(session)
        {
        }
    }
}
