namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// An interface to enable the businessbreadcrumb object to create new searchtermitems for us
    /// </summary>
    public interface ISearchTermFactory
    {
        /// <summary>
        /// Method to represent creation of a hydrated search term item that is passed back to us
        /// </summary>
        ISearchTermItem GenerateNewSearchTerm();
    }
}
