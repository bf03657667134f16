using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A tag in a tag collection
    /// </summary>
    public interface ITagCollectionMember : IBaseObj
    {
        /// <summary>
        /// The collection
        /// </summary>
        ITagCollectionHeader ITagCollectionHeader { get; set; }

        /// <summary>
        /// The tag
        /// </summary>
        IBaseTag ITag { get; set; }
    }
}
