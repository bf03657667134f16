namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored link between a file and a tag
    /// </summary>
    public interface IFileTagAssociation : ITagAssociation
    {
        /// <summary>
        /// The tag
        /// </summary>
        IBaseTag IAssociatedTag { get; set; }

        /// <summary>
        /// The file
        /// </summary>
        ISimpleFileLink IFileToBeAssociatedWith { get; set; }
    }
}
