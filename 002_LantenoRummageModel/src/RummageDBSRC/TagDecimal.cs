using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored tag holding a decimal.
    /// </summary>
    public class TagDecimal : BaseTag, ITagDecimal
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagDecimal(Session session)
            : base(session)
        {
        }
    }
}
