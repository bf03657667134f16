using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored thumbnail of a file
    /// </summary>
    public interface IAssociatedImageFileThumbNail : IBaseObj
    {
        /// <summary>
        /// The thumbnail
        /// </summary>
        byte[] Image { get; set; }

        /// <summary>
        /// Hash of the contents of the file
        /// </summary>
        string HashofFile { get; set; }
    }
}
