/*
 * Adapts XPO's UnitOfWork to the IUnitOfWork the repository works through. Record interfaces such
 * as IFileImport are mapped to the class registered for them in XPOModelModule.Container, and
 * every key lookup goes through that mapping before XPO sees the type. The other members pass
 * their call on to the XPO method of the same purpose, dropping extra flags. Members that have no
 * XPO counterpart here throw NotSupportedException, so callers must keep to the members that pass
 * calls on.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using Lanteno.Utils.Interfaces.Repository;
using Unity;

namespace Lanteno.Rummage.Model.Helpers
{
    /// <summary>
    /// The XPO unit of work Rummage works through as IUnitOfWork, on the shared data layer
    /// (XpoDefault.DataLayer). Records are asked for by their interface (IFileLink ...) and found
    /// as the class the model module registers for it.
    /// </summary>
    public class LantenoUnitOfWork : UnitOfWork, IUnitOfWork
    {
        /// <summary>
        /// The classes registered for the record interfaces, found once each.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Type> recordClasses = new ConcurrentDictionary<Type, Type>();

        /// <summary>
        /// The parameterless UnitOfWork constructor binds to XpoDefault.DataLayer, so
        /// ConnectionHelper.Connect must have set it before any instance is made.
        /// </summary>
        public LantenoUnitOfWork()
        {
        }

        #region Lanteno Members
        /// <summary>
        /// Raised after BeginTransaction.
        /// </summary>
        public event EventHandler AfterBeginTransactionLanteno;

        public override void BeginTransaction()
        {
            // The event is raised only once the base transaction has started; if the base call
            // throws, no handler runs.
            base.BeginTransaction();
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler handler = AfterBeginTransactionLanteno;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Exposes XPO's protected PurgeDeletedObjects, which removes from the store the records
        /// XPO has only marked as deleted.
        /// </summary>
        public void PurgeDeletedObjectsLANTENO()
        {
            PurgeDeletedObjects();
        }

        /// <summary>
        /// The stored record with this OID; an interface type stands for the class registered for
        /// it (IFileImport for FileImport).
        /// </summary>
        public override object GetObjectByKey(Type classType, object id, bool alwaysGetFromDb)
        {
            // Every key lookup in this class ends here, so both the interface-typed and the
            // class-typed calls resolve to the same stored record.
            return base.GetObjectByKey(RecordClass(classType), id, alwaysGetFromDb);
        }

        public object GetObjectByKey(Type classType, object id)
        {
            // With alwaysGetFromDb false, a record already loaded in this unit of work may be
            // returned without a fresh read.
            return GetObjectByKey(classType, id, false);
        }

        public ClassType GetObjectByKey<ClassType>(object id, bool alwaysGetFromDb)
        {
            // ClassType may be an interface: GetObjectByKey<IFileLink>(7, false) looks up FileLink
            // with OID 7 and casts the result back to IFileLink.
            return (ClassType)GetObjectByKey(typeof(ClassType), id, alwaysGetFromDb);
        }

        public ICollection GetObjectsByKey<T>(ICollection idCollection, bool alwaysGetFromDb) where T : IBaseObj
        {
            // Each id is looked up on its own, in input order, and ids with no record are dropped,
            // so the list can be shorter than idCollection.
            return idCollection.Cast<object>().Select(id => GetObjectByKey(typeof(T), id, alwaysGetFromDb)).Where(o => o != null).ToList();
        }

        /// <summary>
        /// Maps a record type to the class to load. A class is returned as it is; an interface
        /// gives the type its first registration in XPOModelModule.Container is mapped to, or the
        /// interface itself when none is registered.
        /// </summary>
        private static Type RecordClass(Type type)
        {
            if (!type.IsInterface)
            {
                return type;
            }
            // The answer, including the fall-back to the interface, is cached per interface for
            // the life of the process, so a registration made after the first lookup of that
            // interface is not seen.
            return recordClasses.GetOrAdd(type, t =>
            {
                IContainerRegistration registration = XPOModelModule.Container.Registrations.FirstOrDefault(r => r.RegisteredType == t);
                return registration == null ? t : registration.MappedToType;
            });
        }
        #endregion

        #region Other IUnitOfWork Members
        public bool IsNewObject(object theObject, bool includeParent)
        {
            // includeParent is not used; the answer is XPO's for this unit of work alone.
            return IsNewObject(theObject);
        }

        public bool IsObjectMarkedDeleted(object theObject)
        {
            // Throws InvalidCastException for an object that is not an XPBaseObject.
            return ((XPBaseObject)theObject).IsDeleted;
        }

        public void Reload(object theObject, bool forceAggregatesReload)
        {
            // forceAggregatesReload is not used; XPO's plain Reload is done.
            Reload(theObject);
        }

        public void Save(ICollection objects)
        {
            // Objects are saved in turn, so if one fails, those before it are already saved in the
            // unit of work.
            foreach (object theObject in objects)
            {
                Save(theObject);
            }
        }

        public void DropChanges()
        {
            // Discards the unit of work's changes not yet committed.
            RollbackTransaction();
        }

        public object GetKeyValue(object theObject)
        {
            // Every Rummage record derives from XPObject, whose key is the integer Oid.
            return ((XPObject)theObject).Oid;
        }

        /// <summary>
        /// The key is converted to int, so a long 42 or the string "42" both give Oid 42; a value
        /// outside the int range throws OverflowException.
        /// </summary>
        public void SetKeyValue(object theObject, object keyValue)
        {
            ((XPObject)theObject).Oid = Convert.ToInt32(keyValue);
        }

        /// <summary>
        /// Makes the tables of the model's record classes.
        /// </summary>
        public void UpdateSchema()
        {
            // Makes the tables of the persistent classes in this class's own assembly.
            UpdateSchema(typeof(LantenoUnitOfWork).Assembly);
        }

        /// <summary>
        /// This member and every one after it in this region throw NotSupportedException; they
        /// exist only to complete IUnitOfWork.
        /// </summary>
        public void ReloadChangedObjects()
        {
            throw new NotSupportedException();
        }

        public bool InTransaction
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsObjectsLoading
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsObjectsSaving
        {
            get { throw new NotSupportedException(); }
        }

        public ICollection ObjectsSavedInCurrentTransaction
        {
            get { throw new NotSupportedException(); }
        }

        public bool TrackingChanges
        {
            get { throw new NotSupportedException(); }
        }

        public void BeginTrackingChanges()
        {
            throw new NotSupportedException();
        }

        public void ClearDatabase()
        {
            throw new NotSupportedException();
        }

        public ICollection CollectReferencingObjects(object target)
        {
            throw new NotSupportedException();
        }

        public void Connect()
        {
            throw new NotSupportedException();
        }

        public void CreateObjectTypeRecords()
        {
            throw new NotSupportedException();
        }

        public void CreateObjectTypeRecords(bool createOnlyNecessary)
        {
            throw new NotSupportedException();
        }

        public void CreateObjectTypeRecords(params Assembly[] assemblies)
        {
            throw new NotSupportedException();
        }

        public void CreateObjectTypeRecords(params Type[] types)
        {
            throw new NotSupportedException();
        }

        public void CreateObjectTypeRecords(bool createOnlyNecessary, params Assembly[] assemblies)
        {
            throw new NotSupportedException();
        }

        public void CreateObjectTypeRecords(bool createOnlyNecessary, params Type[] types)
        {
            throw new NotSupportedException();
        }

        public void Disconnect()
        {
            throw new NotSupportedException();
        }

        public void DropCache()
        {
            throw new NotSupportedException();
        }

        public void DropIdentityMap()
        {
            throw new NotSupportedException();
        }

        public void ExplicitBeginTransaction()
        {
            throw new NotSupportedException();
        }

        public void ExplicitCommitTransaction()
        {
            throw new NotSupportedException();
        }

        public void ExplicitRollbackTransaction()
        {
            throw new NotSupportedException();
        }

        public void FlushChanges()
        {
            throw new NotSupportedException();
        }

        public object GetLoadedObjectByKey(Type classType, object id)
        {
            throw new NotSupportedException();
        }

        public ICollection<T> GetObjectsFromQuery<T>(string sql)
        {
            throw new NotSupportedException();
        }

        public ICollection GetObjectsToDelete()
        {
            throw new NotSupportedException();
        }

        public ICollection GetObjectsToDelete(bool includeParent)
        {
            throw new NotSupportedException();
        }

        public ICollection GetObjectsToSave()
        {
            throw new NotSupportedException();
        }

        public ICollection GetObjectsToSave(bool includeParent)
        {
            throw new NotSupportedException();
        }

        public bool IsObjectToDelete(object theObject)
        {
            throw new NotSupportedException();
        }

        public bool IsObjectToDelete(object theObject, bool includeParent)
        {
            throw new NotSupportedException();
        }

        public bool IsObjectToSave(object theObject)
        {
            throw new NotSupportedException();
        }

        public bool IsObjectToSave(object theObject, bool includeParent)
        {
            throw new NotSupportedException();
        }

        public void Load<T>(IEnumerable<T> objects, params string[] collections) where T : class
        {
            throw new NotSupportedException();
        }

        public void PreFetch<T>(IEnumerable<T> objects, params string[] collections) where T : class
        {
            throw new NotSupportedException();
        }

        public void PreFetch<T>(IEnumerable<T> objects, string collectionInObjects, IEnumerable collectionsContent)
        {
            throw new NotSupportedException();
        }

        public void RemoveFromDeleteList(object theObject)
        {
            throw new NotSupportedException();
        }

        public void RemoveFromLists(object theObject)
        {
            throw new NotSupportedException();
        }

        public void RemoveFromSaveList(object theObject)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
