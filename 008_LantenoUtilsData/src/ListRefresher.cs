using System.Collections.Generic;
using System.Linq;
using Lanteno.Utils.Interfaces.Lists;

namespace Lanteno.Utils.Data
{
    /// <summary>
    /// Registry of lists keyed by the item type they were added under. Entries sit in a plain list,
    /// so a list added twice is refreshed twice.
    /// </summary>
    public class ListRefresher : IListRefresher
    {

        private List<KeyValuePair<System.Type, IObservableRefreshableCollection>> collectionsNeedingRefreshing = new List<KeyValuePair<System.Type, IObservableRefreshableCollection>> ();

        ///	<summary>
        ///	Refresh all the subscribing lists for the given list from its source
        ///	</summary>
        ///	<param name="refreshContentsAsWell">if set to <c>true</c> [refresh contents as well].</param>
        public void RefreshAllSubscribingLists (bool refreshContentsAsWell)
        {
            // Iterates a copy so that a refresh which adds or removes registrations does not break
            // the enumeration.
            List<KeyValuePair<System.Type, IObservableRefreshableCollection>> collections = collectionsNeedingRefreshing.ToList ();

            foreach ( KeyValuePair<System.Type, IObservableRefreshableCollection> kvp in collections )
            {
                kvp.Value.RefreshListFromSource (refreshContentsAsWell);
            }
        }

        ///	<summary>
        ///	Refresh all the subscribing lists for the given list from its source
        ///	</summary>
        ///	<param name="refreshContentsAsWell">if set to <c>true</c> [refresh contents as well].</param>
        public void RefreshSubscribingLists <T> (bool refreshContentsAsWell)
        {

            // Matches the registered type exactly. Lists added under a base or derived type are
            // not refreshed.
            List<KeyValuePair<System.Type, IObservableRefreshableCollection>> collections = collectionsNeedingRefreshing.Where (x => x.Key == typeof (T)).ToList ();

            foreach ( KeyValuePair<System.Type, IObservableRefreshableCollection> kvp in collections )
            {
                kvp.Value.RefreshListFromSource (refreshContentsAsWell);
            }
        }
        /// <summary>
        /// Adds the list for refreshing.
        /// </summary>
        /// <param name="lst">The LST.</param>
        public void AddListForRefreshing <T> (IObservableRefreshableCollection lst)
        {
            collectionsNeedingRefreshing.Add (new KeyValuePair<System.Type, IObservableRefreshableCollection> (typeof (T), lst));
        }

        /// <summary>
        /// Removes the list from refreshing.
        /// </summary>
        /// <param name="lst">The LST.</param>
        public void RemoveListFromRefreshing <T> (IObservableRefreshableCollection lst)
        {
            // Removes one entry only, and only when both the type and the list match a
            // registration.
            collectionsNeedingRefreshing.Remove (new KeyValuePair<System.Type, IObservableRefreshableCollection> (typeof (T), lst));
        }
    }
}
