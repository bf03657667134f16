using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored thumbnail of a file; files with the same contents share one, by the file's hash.
    /// </summary>
    public class AssociatedImageFileThumbNail : BaseObj, IAssociatedImageFileThumbNail
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public AssociatedImageFileThumbNail(Session session)
            : base(session)
        {
        }

        #region Properties
        public byte[] Image
        {
            get { return fImage; }
            set { SetPropertyValue("Image", ref fImage, value); }
        }

        [Indexed(Unique = true)]
        public string HashofFile
        {
            get { return fHashofFile; }
            set { SetPropertyValue("HashofFile", ref fHashofFile, value); }
        }
        #endregion

        #region Internal Implementation
        private byte[] fImage;
        private string fHashofFile;
        #endregion
    }
}
