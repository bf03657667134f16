namespace Lanteno.Utils.Interfaces.Lists
{
    /// <summary>
    /// Interface to handle the refreshing of lists
    /// </summary>
    public interface IListRefresher
    {
        /// <summary>
        /// Object that manages our refreshing of list objects
        /// </summary>
        /// <param name="refreshContentsAsWell"></param>
        void RefreshAllSubscribingLists(bool refreshContentsAsWell);
        /// <summary>
        /// Refresh all classes that are subscribing to T
        /// </summary>
        /// <param name="refreshContentsAsWell"></param>
        void RefreshSubscribingLists<T>(bool refreshContentsAsWell);

        /// <summary>
        /// Add a list subscriber
        /// </summary>
        /// <param name="lst">the list to add</param>
        void AddListForRefreshing<T>(IObservableRefreshableCollection lst);
        /// <summary>
        /// Remove a list subscriber
        /// </summary>
        /// <param name="lst">the list to remove</param>
        void RemoveListFromRefreshing<T>(IObservableRefreshableCollection lst);
    }
}
