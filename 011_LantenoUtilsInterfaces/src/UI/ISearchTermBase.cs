namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// A base item for a search term where we can save the state, xml serializable object to store the item that is then hydrated
    /// </summary>
    public interface ISearchTermBase
    {
        /// <summary>
        /// Who is this item currently Owned By
        /// </summary>
        ISearchTermList OwnerOfSearchTerm { get; set; }
    }
}
