using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Lanteno.Utils.Interfaces.Repository
{
    /// <summary>
    /// A wrapper object for a unit of work that is the transactional part of a ORM layer
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        /// <summary>
        /// Event raised after protected virtual methods BeginTransaction is exited.
        /// Used for implicit checking if we should be disposing of the UOW Object
        /// </summary>
        event EventHandler AfterBeginTransactionLanteno;

        /// <summary>
        /// Commit changes to the store.
        /// </summary>
        void CommitChanges();

        /// <summary>
        /// Rollback a transaction...
        /// </summary>
        void RollbackTransaction();

        /// <summary>
        /// Reload the state of any changed objects
        /// </summary>
        void ReloadChangedObjects();

        /// <summary>
        /// Are we in a transaction?
        /// </summary>
        bool InTransaction { get; }

        /// <summary>
        /// Are we connected to a database?
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Are we currently loading objects into the database?
        /// </summary>
        bool IsObjectsLoading { get; }

        /// <summary>
        /// Are we currently saving objects to the database?
        /// </summary>
        bool IsObjectsSaving { get; }

        /// <summary>
        /// objects saved in the current transaction
        /// </summary>
        ICollection ObjectsSavedInCurrentTransaction { get; }

        /// <summary>
        /// Returns if the unitOfWork tracks changes for subsequent commit return False
        /// in read-only scenario to improve perfomance. When false value is assigned, object 
        /// recording is disabled and existing record is cleaned from memory 
        /// </summary>
        bool TrackingChanges { get; }
        
        /// <summary>
        /// Begin tracking changes for commit at some future point
        /// </summary>
        void BeginTrackingChanges();
        /// <summary>
        /// Begin a transaction
        /// </summary>
        void BeginTransaction();
        /// <summary>
        /// Clear all records from the database
        /// </summary>
        void ClearDatabase();
        /// <summary>
        /// Collect all objects referenced in a target object
        /// </summary>
        /// <param name="target">target object</param>
        /// <returns></returns>
        ICollection CollectReferencingObjects(object target);
        /// <summary>
        /// Commit a transaction
        /// </summary>
        void CommitTransaction();
        /// <summary>
        /// Connect to the database
        /// </summary>
        void Connect();
        /// <summary>
        /// Create object type records
        /// </summary>
        void CreateObjectTypeRecords();
        /// <summary>
        /// Create object type records passing true means only create the ones that are required for the app to work, false means all.
        /// </summary>
        /// <param name="createOnlyNecessary"></param>
        void CreateObjectTypeRecords(bool createOnlyNecessary);
        /// <summary>
        /// Create object type records searching an entire assembly for the types
        /// </summary>
        /// <param name="assemblies"></param>
        void CreateObjectTypeRecords(params Assembly[] assemblies);
        /// <summary>
        /// Create object type records for a given type
        /// </summary>
        /// <param name="types"></param>
        void CreateObjectTypeRecords(params Type[] types);

        /// <summary>
        /// Create object type records passing true means only create the ones that are required for the app to work, false means all.
        /// </summary>
        /// <param name="createOnlyNecessary"></param>
        /// <param name="assemblies"></param>
        void CreateObjectTypeRecords(bool createOnlyNecessary, params Assembly[] assemblies);

        /// <summary>
        /// Create object type records passing true means only create the ones that are required for the app to work, false means all.
        /// </summary>
        /// <param name="createOnlyNecessary"></param>
        /// <param name="types"></param>
        void CreateObjectTypeRecords(bool createOnlyNecessary, params Type[] types);
        /// <summary>
        /// Delete a collection of objects
        /// </summary>
        /// <param name="objects">ICollection collection of objects to delete</param>
        void Delete(ICollection objects);
        /// <summary>
        /// Delete an object
        /// </summary>
        /// <param name="theObject">The object to delete</param>
        void Delete(object theObject);
        /// <summary>
        /// Disconnect from the database
        /// </summary>
        void Disconnect();
        /// <summary>
        /// Drop the cache so its clean
        /// </summary>
        void DropCache();
        /// <summary>
        /// Drop all the database changes pending
        /// </summary>
        void DropChanges();
        /// <summary>
        /// Drop everything from an identity scope
        /// </summary>
        void DropIdentityMap();
        /// <summary>
        /// Execute a non query command
        /// </summary>
        /// <param name="sql">Sql strings passed as command</param>
        /// <returns></returns>
        int ExecuteNonQuery(string sql);
        /// <summary>
        /// Execute a query passign the params as values only, we then map them to names and return the object
        /// </summary>
        /// <param name="sql">Sql to execute</param>
        /// <param name="parameterValues">Parameter values</param>
        /// <returns></returns>
        int ExecuteNonQuery(string sql, object[] parameterValues);

        /// <summary>
        /// Execute a non query and role with the params passed
        /// </summary>
        /// <param name="sql">Sql Statement</param>
        /// <param name="parameterNames">Names of parameters</param>
        /// <param name="parameterValues">Values of the parameters</param>
        /// <returns></returns>
        int ExecuteNonQuery(string sql, string[] parameterNames, object[] parameterValues);

        /// <summary>
        /// Execute a scaler
        /// </summary>
        /// <param name="sql">Command to execute</param>
        /// <returns></returns>
        object ExecuteScalar(string sql);

        /// <summary>
        /// See above for overload info
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        object ExecuteScalar(string sql, object[] parameterValues);

        /// <summary>
        /// See above for overload info
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameterNames"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        object ExecuteScalar(string sql, string[] parameterNames, object[] parameterValues);

        /// <summary>
        /// Explicity begin a transaction used for a specific purpose where we want to throw something and catch it...
        /// </summary>
        void ExplicitBeginTransaction();
        /// <summary>
        /// Commit any pending changes and reset any transaction related counters
        /// </summary>
        void ExplicitCommitTransaction();
        /// <summary>
        /// Explicitly rollback the transaction and reset counters
        /// </summary>
        void ExplicitRollbackTransaction();

        /// <summary>
        /// Flush the changes to the database and bwtween saves this helps cut down on excessive prepared sql...
        /// </summary>
        void FlushChanges();

        /// <summary>
        /// Get the key of an object
        /// </summary>
        /// <param name="theObject"></param>
        /// <returns></returns>
        object GetKeyValue(object theObject);

        /// <summary>
        /// See if an object is in the list based on its primary key
        /// </summary>
        /// <param name="classType">the class type</param>
        /// <param name="id">The id to look for</param>
        /// <returns></returns>
        object GetLoadedObjectByKey(Type classType, object id);

        /// <summary>
        /// Get a IEnumerable list of objects from a sql query
        /// </summary>
        /// <param name="sql">Sql Statement</param>        
        /// <returns></returns>
        ICollection<T> GetObjectsFromQuery<T>(string sql);
        
        /// <summary>
        /// Get the collection of objects being deleted from within the object tree
        /// </summary>
        /// <returns></returns>
        ICollection GetObjectsToDelete();
        /// <summary>
        /// Get objects to remove also include if the parent list forces delete cascade
        /// </summary>
        /// <param name="includeParent"></param>
        /// <returns></returns>
        ICollection GetObjectsToDelete(bool includeParent);

        /// <summary>
        /// Get the collection of objects to save
        /// </summary>
        /// <returns></returns>
        ICollection GetObjectsToSave();

        /// <summary>
        /// Get a collection of objects to save include parent
        /// </summary>
        /// <param name="includeParent"></param>
        /// <returns></returns>
        ICollection GetObjectsToSave(bool includeParent);

        /// <summary>
        /// Get a list of objects by their keys
        /// </summary>
        /// <param name="idCollection">ICollection of primary key</param>
        /// <param name="alwaysGetFromDb">alway go to the database in case its changed since</param>
        /// <returns></returns>
        ICollection GetObjectsByKey<T>(ICollection idCollection, bool alwaysGetFromDb) where T : IBaseObj;

        /// <summary>
        /// Get a strongly typed object of type belonging to unit of work and a given id of identity.
        /// </summary>
        /// <typeparam name="ClassType"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        ClassType GetObjectByKey<ClassType>(object id);
        /// <summary>
        /// Get a strongly typed object of type belonging to unit of work and a given id of identity.
        /// </summary>
        /// <typeparam name="ClassType"></typeparam>
        /// <param name="id"></param>
        /// <param name="alwaysGetFromDb"></param>
        /// <returns></returns>
        ClassType GetObjectByKey<ClassType>(object id, bool alwaysGetFromDb);

        /// <summary>
        /// Return object of type belonging to unit of work and a given id of identity.
        /// </summary>
        /// <param name="classType"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        object GetObjectByKey(Type classType, object id);
        /// <summary>
        /// Return object of type belonging to unit of work and a given id of identity.
        /// </summary>
        /// <param name="classType"></param>
        /// <param name="id"></param>
        /// <param name="alwaysGetFromDb"></param>
        /// <returns></returns>
        object GetObjectByKey(Type classType, object id, bool alwaysGetFromDb);

        /// <summary>
        /// Is this a new object?
        /// </summary>
        /// <param name="theObject"></param>
        /// <returns></returns>
        bool IsNewObject(object theObject);
        /// <summary>
        /// Is this a new object?
        /// </summary>
        /// <param name="theObject"></param>
        /// <param name="includeParent"></param>
        /// <returns></returns>
        bool IsNewObject(object theObject, bool includeParent);
        /// <summary>
        /// Is the object marked deleted?
        /// </summary>
        /// <param name="theObject"></param>
        /// <returns></returns>
        bool IsObjectMarkedDeleted(object theObject);
        /// <summary>
        /// Is the object marked to be deleted?
        /// </summary>
        /// <param name="theObject"></param>
        /// <returns></returns>
        bool IsObjectToDelete(object theObject);
        /// <summary>
        /// Is the object marked to be deleted, include the parent list as well in the exploration ?
        /// </summary>
        /// <param name="theObject"></param>
        /// <param name="includeParent"></param>
        /// <returns></returns>
        bool IsObjectToDelete(object theObject, bool includeParent);
        /// <summary>
        /// Is the Object marked to be saved?
        /// </summary>
        /// <param name="theObject"></param>
        /// <returns></returns>
        bool IsObjectToSave(object theObject);
        /// <summary>
        /// Is the Object marked to be saved, include the parent list as well in the exploration ?
        /// </summary>
        /// <param name="theObject"></param>
        /// <param name="includeParent"></param>
        /// <returns></returns>
        bool IsObjectToSave(object theObject, bool includeParent);
        /// <summary>
        /// Load a collection of objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objects"></param>
        /// <param name="collections"></param>
        void Load<T>(IEnumerable<T> objects, params string[] collections) where T : class;
        /// <summary>
        /// Prefetch a supplied collection of objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objects"></param>
        /// <param name="collections"></param>
        void PreFetch<T>(IEnumerable<T> objects, params string[] collections) where T : class;
        /// <summary>
        /// Prefetch a supplied collection of objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objects"></param>
        /// <param name="collectionInObjects"></param>
        /// <param name="collectionsContent"></param>
        void PreFetch<T>(IEnumerable<T> objects, string collectionInObjects, IEnumerable collectionsContent);
        /// <summary>
        /// Reload an object
        /// </summary>
        /// <param name="theObject"></param>
        void Reload(object theObject);
        /// <summary>
        /// Reload an object
        /// </summary>
        /// <param name="theObject"></param>
        /// <param name="forceAggregatesReload"></param>
        void Reload(object theObject, bool forceAggregatesReload);
        /// <summary>
        /// Remove an object from the delete list
        /// </summary>
        /// <param name="theObject"></param>
        void RemoveFromDeleteList(object theObject);
        /// <summary>
        /// Remove an object from memory
        /// </summary>
        /// <param name="theObject"></param>
        void RemoveFromLists(object theObject);
        /// <summary>
        /// Remove an object from the save list
        /// </summary>
        /// <param name="theObject"></param>
        void RemoveFromSaveList(object theObject);
        /// <summary>
        /// Save the items in the collection to the database
        /// </summary>
        /// <param name="objects">ICollection list of objects to save</param>
        void Save(ICollection objects);
        /// <summary>
        /// Save an object
        /// </summary>
        /// <param name="theObject">The object to save</param>
        void Save(object theObject);
        /// <summary>
        /// Set the durable key value on an object
        /// </summary>
        /// <param name="theObject"></param>
        /// <param name="keyValue"></param>
        void SetKeyValue(object theObject, object keyValue);
        /// <summary>
        /// Represent the contents of the object as a string...
        /// </summary>
        /// <returns></returns>
        string ToString();
        /// <summary>
        /// Update the database schema for any changed objects
        /// </summary>
        void UpdateSchema();
        /// <summary>
        /// Update the database schema for any changed objects by searching types in the assemblies
        /// </summary>
        /// <param name="assemblies"></param>
        void UpdateSchema(params Assembly[] assemblies);
        /// <summary>
        /// Update the database schema for any changed objects for specific types set
        /// </summary>
        /// <param name="types"></param>
        void UpdateSchema(params Type[] types);

        /// <summary>
        /// Remove all the objects marked deleted from the database
        /// </summary>
        void PurgeDeletedObjectsLANTENO();        
    }
}
