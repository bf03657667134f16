namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag holding a decimal
    /// </summary>
    public interface ITagDecimal : IBaseTag
    {
    }
}
