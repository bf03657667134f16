using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lanteno.Utils.Settings.UI
{
    /// <summary>
    /// Turns sequences into collections a view can bind to.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// A new observable collection holding the items of the sequence, in order.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}
