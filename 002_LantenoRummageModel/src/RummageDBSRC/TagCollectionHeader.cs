using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored collection of tags, such as the tags of one person.
    /// </summary>
    public class TagCollectionHeader : BaseObj, ITagCollectionHeader
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TagCollectionHeader(Session session)
            : base(session)
        {
        }

        #region Properties
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue("Name", ref fName, value); }
        }

        public string Description
        {
            get { return fDescription; }
            set { SetPropertyValue("Description", ref fDescription, value); }
        }

        /// <summary>
        /// The image shown with the collection.
        /// </summary>
        public AssociatedImage TagCollectionImage
        {
            get { return fTagCollectionImage; }
            set { SetPropertyValue("TagCollectionImage", ref fTagCollectionImage, value); }
        }

        public IAssociatedImage ITagCollectionImage
        {
            get { return TagCollectionImage; }
            set
            {
                if (!ReferenceEquals(value, TagCollectionImage))
                {
                    TagCollectionImage = (AssociatedImage)value;
                }
            }
        }
        #endregion

        #region Internal Implementation
        private string fName;
        private string fDescription;
        private AssociatedImage fTagCollectionImage;
        #endregion
    }
}
