/*
 * Exercises the thread-safe observable collections and the hashing helper: change notices come in
 * order, suspended notices are held until released, a query-backed list reloads from its source,
 * and hashes follow file and byte content.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Lists;
using Xunit;

namespace Rummage.Tests.Utils
{
    public class DataTests
    {
        [Fact]
        public void ThreadSafeCollectionRaisesItsChangeWhenItemsAreAddedAndRemoved()
        {
            // Wraps an empty list; the handler records every action so both the order and the
            // count of raised notices can be checked.
            IThreadSafeTypedObservableCollection<string> list = new ThreadSafeTypedObservableCollection<string>(new List<string>());
            var seen = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => seen.Add(e.Action);

            list.Add("a");
            list.Remove("a");

            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove }, seen.ToArray());
        }

        [Fact]
        public void SuspendedCollectionHoldsItsNoticesUntilResumed()
        {
            var list = new ThreadSafeTypedObservableCollection<string>(new List<string>());
            int notices = 0;
            list.CollectionChanged += (s, e) => notices++;

            // While suspended, the add must raise nothing; NotifyChanges then releases the held
            // change as exactly one notice.
            list.SuspendCollectionChangeNotification();
            list.Add("a");
            Assert.Equal(0, notices);
            list.NotifyChanges();
            Assert.Equal(1, notices);
        }

        [Fact]
        public void QueryableCollectionRaisesItsChangesAndRefreshesFromTheQueryItWasBuiltOn()
        {
            var source = new List<string> { "a" };
            ITypedObservableCollectionIQuerableThreadSafe<string> list = new TypedObservableCollectionIQuerableThreadSafe<string>(Dispatcher.CurrentDispatcher, source.AsQueryable());
            var seen = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => seen.Add(e.Action);

            list.Add("b");
            list.Remove("b");
            // Trace: after "b" is added and removed the list holds "a"; refreshing after "c" joins
            // the source yields "a", "c", and the refresh raises one Add, so three notices in all.
            source.Add("c");
            list.RefreshListFromSource(false);

            Assert.Equal(new[] { "a", "c" }, list.ToArray());
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Add }, seen.ToArray());
            // Ends any edit still open on the collection so nothing is left pending after the
            // test.
            if (list.CanCancelEdit) list.CancelEdit();
        }

        [Fact]
        public void HashingGivesOneHashForEqualContentsAndAnotherForDifferent()
        {
            // Two files with identical text and one with other text, so the hash must follow
            // content, not the file name.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "a.txt"), "same words");
                File.WriteAllText(Path.Combine(dir, "b.txt"), "same words");
                File.WriteAllText(Path.Combine(dir, "c.txt"), "other words");

                string a = Hashing.Hash(Path.Combine(dir, "a.txt"));
                Assert.Equal(a, Hashing.Hash(Path.Combine(dir, "b.txt")));
                Assert.NotEqual(a, Hashing.Hash(Path.Combine(dir, "c.txt")));
                Assert.Equal(Hashing.Hash(new byte[] { 1, 2 }), Hashing.Hash(new byte[] { 1, 2 }));
                // The same two byte values in another order must hash differently, so the hash
                // depends on order and not just on which bytes appear.
                Assert.NotEqual(Hashing.Hash(new byte[] { 1, 2 }), Hashing.Hash(new byte[] { 2, 1 }));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
