namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag holding a yes/no value
    /// </summary>
    public interface ITagBool : IBaseTag
    {
    }
}
