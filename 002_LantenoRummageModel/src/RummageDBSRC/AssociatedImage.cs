using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored image shown with a tag or a tag collection; an image is stored once, by its hash.
    /// </summary>
    public class AssociatedImage : BaseObj, IAssociatedImage
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public AssociatedImage(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Binds the object to Session.DefaultSession.
        /// </summary>
        public AssociatedImage()
        {
        }

        #region Properties
        public byte[] Image
        {
            get { return fImage; }
            set { SetPropertyValue("Image", ref fImage, value); }
        }

        [Indexed(Unique = true)]
        public string ImageHash
        {
            get { return fImageHash; }
            set { SetPropertyValue("ImageHash", ref fImageHash, value); }
        }

        public string ImageName
        {
            get { return fImageName; }
            set { SetPropertyValue("ImageName", ref fImageName, value); }
        }
        #endregion

        #region Internal Implementation
        private byte[] fImage;
        private string fImageHash;
        private string fImageName;
        #endregion
    }
}
