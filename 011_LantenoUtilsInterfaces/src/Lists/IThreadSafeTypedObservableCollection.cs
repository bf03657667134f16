using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Lists
{
    /// <summary>
    /// A typed list that raises its change notices on the dispatcher of each listener and can
    /// refresh itself from the source it was built from
    /// </summary>
    /// <typeparam name="T">type of the items in the list</typeparam>
    public interface IThreadSafeTypedObservableCollection<T> : IList<T>, IObservableRefreshableCollection
    {
    }
}
