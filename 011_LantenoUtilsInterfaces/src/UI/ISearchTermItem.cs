using System.Collections.ObjectModel;

namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// A search term thats inot a combobox derivatives...
    /// </summary>
    public interface ISearchTermItem : ISearchTermBase
    {
        /// <summary>
        /// Exclude this item from the search or include?
        /// </summary>
        bool Exclude { get; set; }
        /// <summary>
        /// Human description of seach term
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// Icon for this item to represent it graphically from its content
        /// </summary>
        byte[] IconToGoWithDesc { get; set; }
        /// <summary>
        /// The contents of this searchterm after search populate the list...
        /// </summary>
        ObservableCollection<object> AdvancedContentsListForSearchTerm { get; set; }
        /// <summary>
        /// After the search has occurred if using servers results will be stored in a temp table on the sever use this crispy table as an implicit in clause to drive the site and then clean
        /// up once finished.
        /// </summary>
        string TempTableName { get; set; }
    }
}
