using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Utils.Interfaces.Lists;

namespace Lanteno.Utils.Interfaces.Repository
{
    /// <summary>
    /// An interface to handle writing and reading data back from the db
    /// </summary>
    /// <typeparam name="S"></typeparam>
    /// <remarks>
    /// S is an enum of type Settings.XXX, This is how we decide what settings to store and read back
    /// This allows us to have a strongly typed set of settings for each given project
    /// </remarks>
    public interface IRepository<S> where S : struct
    {        
        /// <summary>
        /// Method to purge/delete all records from a table
        /// I want to wrap this into its own unit of work so that the the object to delete can be disposed before we start and after destruction.
        /// </summary>
        void PurgeAllRecords(IUnitOfWork unitOfWork);


        /// <summary>
        /// Return a IQuerable Result set
        /// </summary>        
        IQueryable<T> GetIQuerableListOfRecords<T>(IUnitOfWork unitOfWork) where T : ISimpleBaseObj;

       

        /// <summary>
        /// In order to select from a table, pass a string[] of ids to this method this will return the name of a temp table that constaisn the list of oids for you to link to a query and filter the result set.
        /// </summary>
        /// <param name="listOfIds"></param>
        /// <returns></returns>
        string StoreIdsInTempTable(List<String> listOfIds);

        /// <summary>
        /// Create a new record in the passed UOW
        /// </summary>        
        T CreateRecord<T>(IUnitOfWork unitOfWork) where T : ISimpleBaseObj;

        /// <summary>
        /// Create a new record and autocommit at the end
        /// </summary>
        T CreateRecord<T>() where T : ISimpleBaseObj;
        
        /// <summary>
        /// Get a setting at a given level using the passed unit of work
        /// </summary>
        /// <typeparam name="T">Expected return type</typeparam>
        /// <param name="setting">Type of setting to read/write from the database</param>
        /// <param name="readFromLowerLevelIfNotFound">Read setting from lower level if the setting is not found in a particular layer</param>
        /// <param name="settingLevel">What level is the setting at?</param>
        /// <param name="unitOfWork">Unit Of Work to execute command</param>
        /// <param name="createIfMissing"></param>
        /// <returns></returns>
        ISettingItem<T> GetSetting<T>(S setting, bool readFromLowerLevelIfNotFound, SettingLevel settingLevel, IUnitOfWork unitOfWork, bool createIfMissing);

        /// <summary>
        /// Get a setting either create or not create if not found
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="setting"></param>
        /// <param name="readFromLowerLevelIfNotFound"></param>
        /// <param name="settingLevel"></param>
        /// <param name="createIfMissing"></param>
        /// <returns></returns>
        ISettingItem<T> GetSetting<T>(S setting, bool readFromLowerLevelIfNotFound, SettingLevel settingLevel, bool createIfMissing);

        /// <summary>
        /// Save the passed in record (will do an insert on database if not there already).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="record"></param>
        void SaveRecord<T>(T record) where T : ISimpleBaseObj;

        /// <summary>
        /// Save record but in one transaction rather than two never use this for saving masses of records always do single saves 
        /// then comit at the end rather than using a loop RecordAdd flush RecordAdd flush this will hammer the s.o.b out of the db
        /// *** And hammer it hard ***
        /// </summary>
        /// <param name="record"></param>
        /// <typeparam name="T"></typeparam>
        /// <param name="comit"></param>
        void SaveRecord<T>(T record, bool comit) where T : ISimpleBaseObj;

        /// <summary>
        /// Delete all records in a table, for cleanup reasons prior to a refresh of records
        /// </summary>
        /// <typeparam name="T"></typeparam>
        void DeleteAllRecordsInTable<T>() where T : ISimpleBaseObj;

        /// <summary>
        /// Delete all records in a table, for cleanup reasons prior to a refresh of records
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="unitOfWork"></param>
        /// <param name="comitAfterSave"></param>
        void DeleteAllRecordsInTable<T>(IUnitOfWork unitOfWork, bool comitAfterSave) where T : ISimpleBaseObj;

        /// <summary>
        /// Get a unit of work object that implements IUnitOfWork
        /// </summary>
        /// <returns></returns>
        IUnitOfWork GetNewUnitOfWork();

        /// <summary>
        /// Get a record based on a predicate if not found AddRecord to the UOW and create a record you can then hydrate with your data
        /// Usage Example:
        /// This get list of Ids from AuditEntry uses GetRecordAddIfNotExists to find xpos BibliographyId columns from the guid list passed in.
        /// which creates an EntryId-BiblioId lookup record in the DB as part of a link/join table when _existing record equals false we hydrate the record with 
        /// the guid
        /// 
        ///foreach (Guid bibliographyId in bibliographyIdLIst)
        /// {
        ///     bool existingRecord;
        ///     EntryId_BiblioId entryIdBiblioIdRecord = GetRecordAddIfDoesntExist<EntryId_BiblioId>(unitOfWorkIn, v => v.BiblioId.uniqueID == bibliographyId, out existingRecord);
        ///     if (!existingRecord)
        ///     {
        ///         entryIdBiblioIdRecord.BiblioId = GetRecordAddIfDoesntExist<Citation_BibliographyEntry>(unitOfWorkIn, v => v.uniqueID == bibliographyId);
        ///         entryIdBiblioIdRecord.AuditEntryId = entryInDb;
        ///     }
        /// }
        /// </summary>

        /// <typeparam name="T"></typeparam>
        /// <param name="uowToGetRecordOn"></param>
        /// <param name="predicateToFindExistingRecord"></param>
        /// <param name="newRecord"></param>
        /// <returns></returns>
        T GetRecordAddIfDoesntExist<T>(IUnitOfWork uowToGetRecordOn, Expression<Func<T, bool>> predicateToFindExistingRecord, Func<string, bool> addRecordFunction, out bool newRecord) where T : ISimpleBaseObj;

        /// <summary>
        /// Get a record based on a predicate if not found AddRecord to the UOW and create a record you can then hydrate with your data
        /// Usage Example:
        /// This get list of Ids from AuditEntry uses GetRecordAddIfNotExists to find xpos BibliographyId columns from the guid list passed in.
        /// which creates an EntryId-BiblioId lookup record in the DB as part of a link/join table when _existing record equals false we hydrate the record with 
        /// the guid
        /// 
        ///foreach (Guid bibliographyId in bibliographyIdLIst)
        /// {
        ///     bool existingRecord;
        ///     EntryId_BiblioId entryIdBiblioIdRecord = GetRecordAddIfDoesntExist<EntryId_BiblioId>(unitOfWorkIn, v => v.BiblioId.uniqueID == bibliographyId, out existingRecord);
        ///     if (!existingRecord)
        ///     {
        ///         entryIdBiblioIdRecord.BiblioId = GetRecordAddIfDoesntExist<Citation_BibliographyEntry>(unitOfWorkIn, v => v.uniqueID == bibliographyId);
        ///         entryIdBiblioIdRecord.AuditEntryId = entryInDb;
        ///     }
        /// }
        /// </summary>

        /// <typeparam name="T"></typeparam>
        /// <param name="uowToGetRecordOn"></param>
        /// <param name="predicateToFindExistingRecord"></param>
        /// <returns></returns>
        T GetRecordAddIfDoesntExist<T>(IUnitOfWork uowToGetRecordOn, Expression<Func<T, bool>> predicateToFindExistingRecord, Func<string, bool> addRecordFunction) where T : ISimpleBaseObj;

        /// <summary>
        /// Get a record based on a predicate; if not found, a record holding the values the predicate compares
        /// its members with (x.A == a &amp;&amp; x.B == b) is added and stored, and then returned
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uowToGetRecordOn"></param>
        /// <param name="predicateToFindExistingRecord"></param>
        /// <returns></returns>
        T GetRecordAddIfDoesntExist<T>(IUnitOfWork uowToGetRecordOn, Expression<Func<T, bool>> predicateToFindExistingRecord) where T : ISimpleBaseObj;

        /// <summary>
        /// As above; alwaysGetFromDb reads the record found again from the database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uowToGetRecordOn"></param>
        /// <param name="predicateToFindExistingRecord"></param>
        /// <param name="alwaysGetFromDb"></param>
        /// <returns></returns>
        T GetRecordAddIfDoesntExist<T>(IUnitOfWork uowToGetRecordOn, Expression<Func<T, bool>> predicateToFindExistingRecord, bool alwaysGetFromDb) where T : ISimpleBaseObj;

        /// <summary>
        /// Interface that manages our refreshing of list objects
        /// </summary>
        IListRefresher ListRefresher { get; set; }

        
    }
}
