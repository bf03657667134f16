using Lanteno.Utils.Interfaces.Lists;

namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// An interface to handle manipulation and change of a searchtermitems list and allow it to recalculate its searchterm contents and create a new filter
    /// </summary>
    public interface ISearchTermList
    {

        /// <summary>
        /// Collection of ISearchTermViewItem Objects 
        /// </summary>
        IThreadSafeTypedObservableCollection<ISearchTermBase> SearchTermItems { get; set; }

        /// <summary>
        /// Remove all search terms
        /// </summary>
        void CallClearAllSearchTermItems();
        /// <summary>
        /// Remove all search terms
        /// </summary>
        void ClearAllSearchTermItems();

        /// <summary>
        /// Call remove on the item to remove and recalulate the filter
        /// </summary>
        /// <param name="itemToRemove">The item to remove</param>
        void CallRemoveSearchTerm(ISearchTermBase itemToRemove);

        /// <summary>
        /// Call add on the item to add and recalulate the filter
        /// </summary>
        /// <param name="itemToAdd">The item to add</param>
        void CallAddSearchTerm(ISearchTermBase itemToAdd);

        /// <summary>
        /// Remove a termBase from our collection
        /// </summary>
        /// <param name="itemToRemove">searchbase of type termBase to remove</param>
        void RemoveSearchTerm(ISearchTermBase itemToRemove);

        /// <summary>
        /// Call this to let this object know the server is about to be called in a while...
        /// </summary>
        void StopTxtSensitiveSearch();

    }
}
