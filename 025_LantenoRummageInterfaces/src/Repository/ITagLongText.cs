namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag holding long text
    /// </summary>
    public interface ITagLongText : IBaseTag
    {
    }
}
