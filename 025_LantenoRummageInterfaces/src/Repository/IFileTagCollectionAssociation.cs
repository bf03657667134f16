namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored link between a file and a tag collection
    /// </summary>
    public interface IFileTagCollectionAssociation : ITagAssociation
    {
    }
}
