namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag holding a date
    /// </summary>
    public interface ITagDate : IBaseTag
    {
    }
}
