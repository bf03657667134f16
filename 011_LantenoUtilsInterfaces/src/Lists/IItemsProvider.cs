using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Lists
{
    /// <summary>
    /// Used to support pages...
    /// </summary>
    public interface IItemsProvider<T>
    {
        /// <summary>
        /// Returns the total count, which is needed to size the pages.
        /// </summary>
        int FetchCount();
        /// <summary>
        /// Returns the page at startIndex; page 3 of 20 starts at index 40.
        /// </summary>
        IList<T> FetchRange(int startIndex, int count);
    }
}
