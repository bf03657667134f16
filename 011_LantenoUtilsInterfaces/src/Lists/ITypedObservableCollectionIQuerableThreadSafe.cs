namespace Lanteno.Utils.Interfaces.Lists
{
    /// <summary>
    /// A thread safe typed list that is filled from an IQueryable of records
    /// </summary>
    /// <typeparam name="T">type of the records in the list</typeparam>
    public interface ITypedObservableCollectionIQuerableThreadSafe<T> : IThreadSafeTypedObservableCollection<T>
    {
    }
}
