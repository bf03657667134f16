using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored tag holding long text.
    /// </summary>
    public class TagLongText : BaseTag, ITagLongText
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagLongText(Session session)
            : base(session)
        {
        }
    }
}
