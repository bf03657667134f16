namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag holding a whole number
    /// </summary>
    public interface ITagInt : IBaseTag
    {
    }
}
