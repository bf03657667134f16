namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A date range the user picked, kept in memory as a tag
    /// </summary>
    public interface ITagCustomDateGroup : ISimpleTag, ISimpleTagDate
    {
    }
}
