namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// One of the date ranges relative to now (yesterday, last week ...) kept in memory under the
    /// Date master tag
    /// </summary>
    public interface ITagHardCodedDateGroup : ISimpleTag, ISimpleTagDate
    {
    }
}
