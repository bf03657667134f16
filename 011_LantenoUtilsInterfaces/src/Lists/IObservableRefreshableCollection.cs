using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections;
using System.Linq;

namespace Lanteno.Utils.Interfaces.Lists
{
    /// <summary>
    /// Interface for a list that can refresh
    /// </summary>
    public interface IObservableRefreshableCollection : IEditableCollectionView, INotifyCollectionChanged, INotifyPropertyChanged
    {    
        /// <summary>
        /// Refresh the data from the list
        /// </summary>
        /// <param name="refreshContentsOfItemsTo"></param>
        void RefreshListFromSource(bool refreshContentsOfItemsTo);

        /// <summary>
        /// Manually Refresh the list from the source
        /// </summary>
        /// <param name="list">The list to refresh with</param>
        /// <param name="refreshContentsOfItemsTo"></param>
        void RefreshListFromSource(IQueryable list, bool refreshContentsOfItemsTo);

        /// <summary>
        /// Manually Refresh the list from the source
        /// </summary>
        /// <param name="list">The list to refresh with</param>
        /// <param name="refreshContentsOfItemsTo"></param>
        void RefreshListFromSource(IEnumerable list, bool refreshContentsOfItemsTo);        
    }
}
