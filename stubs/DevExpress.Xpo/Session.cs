// Stand-in for DevExpress XPO's Session and UnitOfWork (DevExpress.Xpo, which no registry
// serves): one object per OID per session (identity map); new, changed and deleted objects are
// written in one SQLite transaction; raw SQL runs at once on the shared connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DevExpress.Xpo.DB;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Save and Delete write at once, unless BeginTransaction was called: then CommitTransaction
    /// writes them.
    /// </summary>
    public class Session : IDisposable
    {
        [ThreadStatic]
        private static int loading;

        private readonly SimpleDataLayer layer;
        private readonly Dictionary<KeyValuePair<Type, int>, XPBaseObject> identityMap = new Dictionary<KeyValuePair<Type, int>, XPBaseObject>();
        private readonly HashSet<XPBaseObject> newObjects = new HashSet<XPBaseObject>(SameObject.Instance);
        private readonly HashSet<XPBaseObject> changed = new HashSet<XPBaseObject>(SameObject.Instance);
        private readonly HashSet<XPBaseObject> toSave = new HashSet<XPBaseObject>(SameObject.Instance);
        private readonly HashSet<XPBaseObject> toDelete = new HashSet<XPBaseObject>(SameObject.Instance);
        private readonly Random gcRecords = new Random();
        private bool inTransaction;
        private long created;

        /// <summary>A session on XpoDefault.DataLayer.</summary>
        public Session()
            : this(XpoDefault.DataLayer)
        {
        }

        public Session(IDataLayer layer)
        {
            // This stub accepts only a SimpleDataLayer, and any other IDataLayer makes the
            // constructor throw. XPO's Session works over any data layer, ThreadSafeDataLayer
            // among them.
            this.layer = layer as SimpleDataLayer;
            if (this.layer == null)
            {
                throw new ArgumentException("A SimpleDataLayer is needed (is XpoDefault.DataLayer set?)", "layer");
            }
        }

        /// <summary>XpoDefault.Session: objects made without a session belong to it.</summary>
        public static Session DefaultSession => XpoDefault.Session;

        public IDataLayer DataLayer => layer;

        public bool IsConnected => layer.Connection.State == System.Data.ConnectionState.Open;

        /// <summary>True while this thread builds objects from rows.</summary>
        internal static bool IsLoadingOnThisThread => loading > 0;

        /// <summary>A UnitOfWork writes all its new and changed objects, not only saved ones.</summary>
        internal virtual bool WritesAllChanges => false;

        internal void RegisterNew(XPBaseObject o)
        {
            lock (layer.SyncRoot)
            {
                o.created = ++created;
                newObjects.Add(o);
            }
        }

        internal void MarkChanged(XPBaseObject o)
        {
            lock (layer.SyncRoot)
            {
                if (!o.isNew)
                {
                    changed.Add(o);
                }
            }
        }

        public void Save(object theObject)
        {
            XPBaseObject o = (XPBaseObject)theObject;
            lock (layer.SyncRoot)
            {
                if (!o.IsDeleted)
                {
                    toSave.Add(o);
                }
            }
            WriteUnlessBuffered();
        }

        /// <summary>Sets GCRecord on the row, or with [DeferredDeletion(false)] removes it.</summary>
        public void Delete(object theObject)
        {
            XPBaseObject o = (XPBaseObject)theObject;
            lock (layer.SyncRoot)
            {
                o.IsDeleted = true;
                toSave.Remove(o);
                changed.Remove(o);
                if (!newObjects.Remove(o))
                {
                    toDelete.Add(o);
                }
            }
            WriteUnlessBuffered();
        }

        public void Delete(ICollection objects)
        {
            foreach (object o in objects.Cast<object>().ToList())
            {
                Delete(o);
            }
        }

        private void WriteUnlessBuffered()
        {
            if (!inTransaction && !WritesAllChanges)
            {
                Flush(false);
            }
        }

        public bool IsNewObject(object theObject) => ((XPBaseObject)theObject).isNew;

        /// <summary>The stored object of this class (or a subclass) with this OID; null if none or deleted.</summary>
        public ClassType GetObjectByKey<ClassType>(object id) => (ClassType)GetObjectByKey(typeof(ClassType), id, false);

        /// <summary>alwaysGetFromDb reads the row again even when the object is loaded.</summary>
        public virtual object GetObjectByKey(Type classType, object id, bool alwaysGetFromDb)
        {
            ClassInfo ci = ClassInfo.Get(classType);
            // Every key here is an int OID, so an id that cannot be converted, such as a Guid or a
            // non-numeric string, throws from Convert.ToInt32. XPO also allows keys of other types
            // through its Key attribute.
            int oid = Convert.ToInt32(id);
            lock (layer.SyncRoot)
            {
                XPBaseObject o;
                if (!alwaysGetFromDb && identityMap.TryGetValue(Key(ci, oid), out o))
                {
                    return classType.IsInstanceOfType(o) && !o.IsDeleted ? o : null;
                }
                return Load(ci, new List<int> { oid }, alwaysGetFromDb).FirstOrDefault();
            }
        }

        /// <summary>Reads the object's row again, dropping its unsaved changes.</summary>
        public void Reload(object theObject)
        {
            XPBaseObject o = (XPBaseObject)theObject;
            lock (layer.SyncRoot)
            {
                changed.Remove(o);
                toSave.Remove(o);
                if (!o.isNew)
                {
                    Load(ClassInfo.Get(o.GetType()), new List<int> { o.key }, true);
                }
            }
        }

        /// <summary>Every stored, not deleted T (subclasses included), as objects of this session.</summary>
        internal List<T> Query<T>() => Load(ClassInfo.Get(typeof(T)), null, false).Cast<T>().ToList();

        private static KeyValuePair<Type, int> Key(ClassInfo ci, int oid) => new KeyValuePair<Type, int>(ci.Root.Type, oid);

        /// <summary>
        /// Loads the not deleted rows of the class (all, or those OIDs), each as the class its
        /// ObjectType names (the root class when empty). An object already in the session is
        /// refreshed from its row unless it has unsaved changes (or force).
        /// </summary>
        private List<XPBaseObject> Load(ClassInfo ci, List<int> oids, bool force)
        {
            lock (layer.SyncRoot)
            {
                layer.Ensure(ci);
                List<int> order = new List<int>();
                List<object[]> own = new List<object[]>();
                Dictionary<Type, List<int>> subclasses = new Dictionary<Type, List<int>>();
                foreach (string where in OidFilters(ci, oids))
                {
                    foreach (object[] row in layer.Rows(Select(ci) + " WHERE [" + ci.Root.Table + "].GCRecord IS NULL" + where, null, null))
                    {
                        Type c = ClassInfo.ResolveType((string)row[1]) ?? ci.Root.Type;
                        if (c == ci.Type)
                        {
                            own.Add(row);
                        }
                        else if (ci.Type.IsAssignableFrom(c) && !c.IsAbstract && ClassInfo.IsPersistent(c))
                        {
                            if (!subclasses.ContainsKey(c))
                            {
                                subclasses[c] = new List<int>();
                            }
                            subclasses[c].Add(Convert.ToInt32(row[0]));
                        }
                        else
                        {
                            continue;
                        }
                        order.Add(Convert.ToInt32(row[0]));
                    }
                }
                Dictionary<int, XPBaseObject> loaded = new Dictionary<int, XPBaseObject>();
                Fill(ci, own, force, loaded);
                foreach (KeyValuePair<Type, List<int>> sub in subclasses)
                {
                    ClassInfo cc = ClassInfo.Get(sub.Key);
                    layer.Ensure(cc);
                    Fill(cc, OidFilters(cc, sub.Value).SelectMany(where => layer.Rows(Select(cc) + " WHERE 1=1" + where, null, null)).ToList(), force, loaded);
                }
                return order.Where(loaded.ContainsKey).Select(id => loaded[id]).ToList();
            }
        }

        /// <summary>OID, ObjectType and the member columns, the class's tables joined by OID.</summary>
        private static string Select(ClassInfo ci)
        {
            string root = "[" + ci.Root.Table + "]";
            return "SELECT " + root + ".OID, " + root + ".ObjectType" + string.Concat(ci.Members.Select(m => ", [" + m.Table + "].[" + m.Column + "]"))
                   + " FROM " + root + string.Concat(ci.Tables.Skip(1).Select(t => " INNER JOIN [" + t + "] ON [" + t + "].OID = " + root + ".OID"));
        }

        /// <summary>" AND OID IN (...)" in pieces of 500, or one empty filter for all rows.</summary>
        private static IEnumerable<string> OidFilters(ClassInfo ci, List<int> oids)
        {
            if (oids == null)
            {
                return new[] { "" };
            }
            return Enumerable.Range(0, (oids.Count + 499) / 500)
                .Select(i => " AND [" + ci.Root.Table + "].OID IN (" + string.Join(",", oids.Skip(i * 500).Take(500)) + ")");
        }

        /// <summary>Makes or refreshes the session's objects of class cc from its rows.</summary>
        private void Fill(ClassInfo cc, List<object[]> rows, bool force, Dictionary<int, XPBaseObject> loaded)
        {
            List<KeyValuePair<XPBaseObject, object[]>> fill = new List<KeyValuePair<XPBaseObject, object[]>>();
            foreach (object[] row in rows)
            {
                int oid = Convert.ToInt32(row[0]);
                XPBaseObject o;
                if (identityMap.TryGetValue(Key(cc, oid), out o))
                {
                    if (o.IsDeleted)
                    {
                        continue;
                    }
                    // Without a snapshot it is being loaded further up this call.
                    if (o.snapshot != null && (force || !(changed.Contains(o) || toSave.Contains(o))))
                    {
                        fill.Add(new KeyValuePair<XPBaseObject, object[]>(o, row));
                    }
                }
                else
                {
                    loading++;
                    try
                    {
                        o = (XPBaseObject)Activator.CreateInstance(cc.Type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
                    }
                    finally
                    {
                        loading--;
                    }
                    o.key = oid;
                    identityMap[Key(cc, oid)] = o;
                    fill.Add(new KeyValuePair<XPBaseObject, object[]>(o, row));
                }
                loaded[oid] = o;
            }
            // Referenced objects not yet in the session, loaded together per class.
            for (int i = 0; i < cc.Members.Count; i++)
            {
                Member m = cc.Members[i];
                int col = i + 2;
                List<int> refs = m.IsRef ? fill.Where(f => f.Value[col] != null).Select(f => Convert.ToInt32(f.Value[col]))
                    .Where(id => !identityMap.ContainsKey(Key(m.RefInfo, id))).Distinct().ToList() : null;
                if (refs != null && refs.Count > 0)
                {
                    Load(m.RefInfo, refs, false);
                }
            }
            foreach (KeyValuePair<XPBaseObject, object[]> f in fill)
            {
                XPBaseObject o = f.Key;
                o.IsLoading = true;
                try
                {
                    for (int i = 0; i < cc.Members.Count; i++)
                    {
                        Member m = cc.Members[i];
                        object raw = f.Value[i + 2];
                        XPBaseObject target = null;
                        if (m.IsRef && raw != null)
                        {
                            identityMap.TryGetValue(Key(m.RefInfo, Convert.ToInt32(raw)), out target);
                        }
                        m.Set(o, m.IsRef ? (m.Type.IsInstanceOfType(target) ? target : null) : m.FromDb(raw));
                    }
                }
                finally
                {
                    o.IsLoading = false;
                }
                o.snapshot = cc.Values(o);
            }
        }

        /// <summary>
        /// Writes the saved (for a unit of work also all new and changed) and the deleted objects
        /// in one transaction; a changed object gets its changed columns written and
        /// OptimisticLockField one up.
        /// </summary>
        private void Flush(bool all)
        {
            lock (layer.SyncRoot)
            {
                List<XPBaseObject> saves = (all ? toSave.Concat(newObjects).Concat(changed) : toSave).Distinct(SameObject.Instance).Where(o => !o.IsDeleted).ToList();
                List<XPBaseObject> inserts = saves.Where(o => o.isNew).OrderBy(o => o.created).ToList();
                List<KeyValuePair<XPBaseObject, List<Member>>> updates = saves.Where(o => !o.isNew)
                    .Select(o => new KeyValuePair<XPBaseObject, List<Member>>(o, Changes(o))).Where(u => u.Value.Count > 0).ToList();
                List<XPBaseObject> deletes = toDelete.ToList();
                List<XPBaseObject> written = inserts.Concat(updates.Select(u => u.Key)).ToList();
                foreach (XPBaseObject o in written.Concat(deletes))
                {
                    layer.Ensure(ClassInfo.Get(o.GetType()));
                }
                List<XPBaseObject> keyed = new List<XPBaseObject>();
                try
                {
                    layer.InTransaction(() =>
                    {
                        HashSet<XPBaseObject> pending = new HashSet<XPBaseObject>(inserts, SameObject.Instance);
                        List<XPBaseObject> later = new List<XPBaseObject>();
                        foreach (XPBaseObject o in inserts)
                        {
                            InsertAfterReferenced(o, pending, later, keyed);
                        }
                        foreach (XPBaseObject o in later)
                        {
                            Update(o, ClassInfo.Get(o.GetType()).Members.Where(m => m.IsRef).ToList());
                        }
                        foreach (KeyValuePair<XPBaseObject, List<Member>> u in updates)
                        {
                            Update(u.Key, u.Value);
                        }
                        foreach (XPBaseObject o in deletes)
                        {
                            DeleteRow(o);
                        }
                    });
                }
                catch
                {
                    keyed.ForEach(o => o.key = 0);
                    throw;
                }
                foreach (XPBaseObject o in written)
                {
                    ClassInfo ci = ClassInfo.Get(o.GetType());
                    o.isNew = false;
                    o.snapshot = ci.Values(o);
                    newObjects.Remove(o);
                    identityMap[Key(ci, o.key)] = o;
                }
                deletes.ForEach(o => identityMap.Remove(Key(ClassInfo.Get(o.GetType()), o.key)));
                changed.ExceptWith(saves);
                toSave.Clear();
                toDelete.Clear();
            }
        }

        private static List<Member> Changes(XPBaseObject o)
        {
            ClassInfo ci = ClassInfo.Get(o.GetType());
            object[] now = ci.Values(o);
            return ci.Members.Where((m, i) => o.snapshot == null || !(ReferenceEquals(o.snapshot[i], now[i])
                || (now[i] != null && !(now[i] is XPBaseObject) && now[i].Equals(o.snapshot[i])))).ToList();
        }

        /// <summary>Inserts the new objects o refers to first; in a cycle, one reference is written later.</summary>
        private void InsertAfterReferenced(XPBaseObject o, HashSet<XPBaseObject> pending, List<XPBaseObject> later, List<XPBaseObject> keyed)
        {
            if (!pending.Remove(o))
            {
                return;
            }
            ClassInfo ci = ClassInfo.Get(o.GetType());
            foreach (XPBaseObject target in ci.Members.Where(m => m.IsRef).Select(m => m.Get(o)).OfType<XPBaseObject>())
            {
                InsertAfterReferenced(target, pending, later, keyed);
            }
            bool incomplete = false;
            foreach (string table in ci.Tables)
            {
                List<string> cols = new List<string>();
                List<object> values = new List<object>();
                if (table == ci.Root.Table)
                {
                    cols.AddRange(new[] { "ObjectType", "OptimisticLockField" });
                    values.AddRange(new object[] { ci.TypeName, 0 });
                }
                if (table != ci.Root.Table || o.key != 0)
                {
                    cols.Add("OID");
                    values.Add(o.key);
                }
                foreach (Member m in ci.Members.Where(m => m.Table == table))
                {
                    object v = m.Get(o);
                    incomplete |= v is XPBaseObject && ((XPBaseObject)v).key == 0;
                    cols.Add(m.Column);
                    values.Add(v);
                }
                string insert = "INSERT INTO [" + table + "] ([" + string.Join("], [", cols) + "]) VALUES ("
                                + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")";
                if (o.key != 0)
                {
                    layer.NonQuery(insert, null, values.ToArray());
                    continue;
                }
                o.key = Convert.ToInt32(layer.Scalar(insert + "; SELECT last_insert_rowid()", null, values.ToArray()));
                keyed.Add(o);
            }
            if (incomplete)
            {
                later.Add(o);
            }
        }

        private void Update(XPBaseObject o, List<Member> members)
        {
            ClassInfo ci = ClassInfo.Get(o.GetType());
            foreach (string table in ci.Tables)
            {
                List<Member> ms = members.Where(m => m.Table == table).ToList();
                List<string> sets = ms.Select((m, i) => "[" + m.Column + "] = @p" + (i + 1)).ToList();
                if (table == ci.Root.Table)
                {
                    // OptimisticLockField is only raised, and the WHERE clause matches on OID
                    // alone. A row changed meanwhile by another session is therefore overwritten
                    // without error. XPO also compares the stored field and throws
                    // LockingException when it no longer matches.
                    sets.Add("OptimisticLockField = IFNULL(OptimisticLockField, 0) + 1");
                }
                if (sets.Count > 0)
                {
                    layer.NonQuery("UPDATE [" + table + "] SET " + string.Join(", ", sets) + " WHERE OID = @p0", null,
                                   new object[] { o.key }.Concat(ms.Select(m => m.Get(o))).ToArray());
                }
            }
        }

        private void DeleteRow(XPBaseObject o)
        {
            ClassInfo ci = ClassInfo.Get(o.GetType());
            if (ci.Deferred)
            {
                // As in Update, the lock field is raised but never compared before the row is
                // marked deleted, unlike XPO's optimistic locking check.
                layer.NonQuery("UPDATE [" + ci.Root.Table + "] SET GCRecord = @p1, OptimisticLockField = IFNULL(OptimisticLockField, 0) + 1 WHERE OID = @p0", null,
                               new object[] { o.key, gcRecords.Next(1, int.MaxValue) });
                return;
            }
            foreach (string table in Enumerable.Reverse(ci.Tables))
            {
                layer.NonQuery("DELETE FROM [" + table + "] WHERE OID = @p0", null, new object[] { o.key });
            }
        }

        /// <summary>From here Save and Delete wait for CommitTransaction.</summary>
        public virtual void BeginTransaction() => inTransaction = true;

        public virtual void CommitTransaction()
        {
            Flush(WritesAllChanges);
            inTransaction = false;
        }

        /// <summary>Drops unsaved work: new objects are forgotten, changed ones get their stored values back.</summary>
        public virtual void RollbackTransaction()
        {
            lock (layer.SyncRoot)
            {
                foreach (XPBaseObject o in changed.Concat(toSave).Where(o => o.snapshot != null).ToList())
                {
                    List<Member> members = ClassInfo.Get(o.GetType()).Members;
                    o.IsLoading = true;
                    try
                    {
                        for (int i = 0; i < members.Count; i++)
                        {
                            members[i].Set(o, o.snapshot[i]);
                        }
                    }
                    finally
                    {
                        o.IsLoading = false;
                    }
                }
                foreach (XPBaseObject o in toDelete)
                {
                    o.IsDeleted = false;
                }
                Forget();
                inTransaction = false;
            }
        }

        private void Forget()
        {
            newObjects.Clear();
            changed.Clear();
            toSave.Clear();
            toDelete.Clear();
        }

        public int ExecuteNonQuery(string sql) => layer.NonQuery(sql, null, null);

        /// <summary>Values for @p0, @p1 ...</summary>
        public int ExecuteNonQuery(string sql, object[] parameterValues) => layer.NonQuery(sql, null, parameterValues);

        public int ExecuteNonQuery(string sql, string[] parameterNames, object[] parameterValues) => layer.NonQuery(sql, parameterNames, parameterValues);

        /// <summary>The first column of the first row; null for no row or SQL NULL.</summary>
        public object ExecuteScalar(string sql) => layer.Scalar(sql, null, null);

        public object ExecuteScalar(string sql, object[] parameterValues) => layer.Scalar(sql, null, parameterValues);

        public object ExecuteScalar(string sql, string[] parameterNames, object[] parameterValues) => layer.Scalar(sql, parameterNames, parameterValues);

        /// <summary>The rows of a SELECT: ResultSet[0].Rows[i].Values, SQL NULL as null.</summary>
        public SelectedData ExecuteQuery(string sql) => new SelectedData(new SelectStatementResult(layer.Rows(sql, null, null).Select(r => new SelectStatementResultRow(r)).ToArray()));

        /// <summary>Makes the tables, missing columns and indexes of the persistent classes in the assemblies.</summary>
        public void UpdateSchema(params Assembly[] assemblies)
        {
            UpdateSchema(assemblies.SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null).ToArray();
                }
            }).Where(ClassInfo.IsPersistent).ToArray());
        }

        public void UpdateSchema(params Type[] types)
        {
            foreach (Type t in types)
            {
                layer.Ensure(ClassInfo.Get(t));
            }
        }

        /// <summary>Removes the rows marked deleted (GCRecord set) of every class stored through this data layer.</summary>
        public void PurgeDeletedObjects()
        {
            List<ClassInfo> classes = ClassInfo.Known.Where(c => layer.IsEnsured(c.Type)).ToList();
            layer.InTransaction(() =>
            {
                foreach (ClassInfo root in classes.Where(c => c.Base == null))
                {
                    foreach (string table in classes.Where(c => c.Root == root).SelectMany(c => c.Tables.Skip(1)).Distinct())
                    {
                        layer.NonQuery("DELETE FROM [" + table + "] WHERE OID IN (SELECT OID FROM [" + root.Table + "] WHERE GCRecord IS NOT NULL)", null, null);
                    }
                    layer.NonQuery("DELETE FROM [" + root.Table + "] WHERE GCRecord IS NOT NULL", null, null);
                }
            });
        }

        /// <summary>Forgets the session's objects and unsaved work; the shared connection stays open.</summary>
        public virtual void Dispose()
        {
            lock (layer.SyncRoot)
            {
                identityMap.Clear();
                Forget();
            }
        }

        /// <summary>Objects compared by reference, whatever Equals they define.</summary>
        private sealed class SameObject : IEqualityComparer<XPBaseObject>
        {
            public static readonly SameObject Instance = new SameObject();

            public bool Equals(XPBaseObject x, XPBaseObject y) => ReferenceEquals(x, y);

            public int GetHashCode(XPBaseObject obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }

    /// <summary>A session that keeps every change until CommitChanges writes them all in one transaction.</summary>
    public class UnitOfWork : Session
    {
        /// <summary>A unit of work on XpoDefault.DataLayer.</summary>
        public UnitOfWork()
        {
        }

        public UnitOfWork(IDataLayer layer)
            : base(layer)
        {
        }

        internal override bool WritesAllChanges => true;

        public virtual void CommitChanges() => CommitTransaction();
    }
}
