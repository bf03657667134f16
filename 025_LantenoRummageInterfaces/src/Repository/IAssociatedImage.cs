using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored image shown with a tag or a tag collection
    /// </summary>
    public interface IAssociatedImage : IBaseObj
    {
        /// <summary>
        /// The image
        /// </summary>
        byte[] Image { get; set; }

        /// <summary>
        /// Hash of the image, which tells images apart
        /// </summary>
        string ImageHash { get; set; }

        /// <summary>
        /// Name of the image
        /// </summary>
        string ImageName { get; set; }
    }
}
