using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored collection of tags, such as the tags of one person
    /// </summary>
    public interface ITagCollectionHeader : IBaseObj
    {
        /// <summary>
        /// Name of the collection
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Description of the collection
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// The image shown with the collection
        /// </summary>
        IAssociatedImage ITagCollectionImage { get; set; }
    }
}
