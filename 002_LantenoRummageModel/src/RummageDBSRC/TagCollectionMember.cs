using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A tag in a tag collection.
    /// </summary>
    public class TagCollectionMember : BaseObj, ITagCollectionMember
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagCollectionMember(Session session)
            : base(session)
        {
        }

        #region Properties
        /// <summary>
        /// The collection.
        /// </summary>
        public TagCollectionHeader TagCollectionHeader
        {
            get { return fTagCollectionHeader; }
            set { SetPropertyValue("TagCollectionHeader", ref fTagCollectionHeader, value); }
        }

        /// <summary>
        /// The tag.
        /// </summary>
        public BaseTag Tag
        {
            get { return fTag; }
            set { SetPropertyValue("Tag", ref fTag, value); }
        }

        public ITagCollectionHeader ITagCollectionHeader
        {
            get { return TagCollectionHeader; }
            set
            {
                if (!ReferenceEquals(value, TagCollectionHeader))
                {
                    TagCollectionHeader = (TagCollectionHeader)value;
                }
            }
        }

        public IBaseTag ITag
        {
            get { return Tag; }
            set
            {
                if (!ReferenceEquals(value, Tag))
                {
                    Tag = (BaseTag)value;
                }
            }
        }
        #endregion

        #region Internal Implementation
        private TagCollectionHeader fTagCollectionHeader;
        private BaseTag fTag;
        #endregion
    }
}
