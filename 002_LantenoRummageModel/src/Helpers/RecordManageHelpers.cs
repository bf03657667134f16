using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using Lanteno.Utils.Interfaces.Lists;
using Lanteno.Utils.Interfaces;
using Lanteno.Rummage.Model;
using Lanteno.Rummage.Model.RummageDBSRC;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using System;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using System.Linq.Expressions;
using Lanteno.Rummage.Model.Connection.Helpers;
using System.Reflection;
using Lanteno.Utils.Data;
using Lanteno.Rummage.Model.ListProviders;
using Lanteno.Utils.LoggingCore;
using System.IO;
using DevExpress.Xpo.DB.Exceptions;
using Unity;
using Unity.Resolution;

namespace Lanteno.Rummage.Model.Helpers
{
    #region Class Repository
    /// <summary>
    /// This class contains methods to manage the records in the XPO database. This is the only location
    /// that Rummage uses to get records from, save records to, or delete records from the XPO database.
    /// </summary>
    public class Repository : Rummage.Interfaces.Repository.IRummageRepository, Utils.Interfaces.Repository.IRepository<RummageSettingEnum>, IDisposable
    {
        #region Constructor
        /// <summary>
        /// A null path is passed on, and ConnectionHelper decides where the store is located.
        /// </summary>
        public Repository(string appName, DataStoreType dataStoreType)
            : this(null, appName, dataStoreType)
        {
        }
        public Repository(string path, string appName, DataStoreType dataStoreType)
        {
            // Connection setup runs inside the constructor, so building a Repository opens, or
            // re-targets, the shared data store.
            ConnectionHelper.Connect(new DataStoreRequest(path, appName)
                                     {
                                         RequestedType = dataStoreType
                                     });

            // The most recently built Repository becomes the static default, replacing any earlier
            // one.
            DefaultRepository = this;

            if (DevExpress.Xpo.Session.DefaultSession == null
                || !DevExpress.Xpo.XpoDefault.Session.IsConnected)
            {
            }
        }
        #endregion

        #region Default Repository
        public static IRummageRepository DefaultRepository;
        #endregion

        #region Methods


        public T GetRecordAddIfDoesntExist<T>(IUnitOfWork uowToGetRecordOn, Expression<Func<T, bool>> predicateToFindExistingRecord, Func<string,bool> addRecordFunction) where T : ISimpleBaseObj
        {
            bool newRecord;
            return GetRecordAddIfDoesntExist(uowToGetRecordOn, predicateToFindExistingRecord,
                                                                addRecordFunction, out newRecord);
        }

        public T GetRecordAddIfDoesntExist<T>(IUnitOfWork uowToGetRecordOn, Expression<Func<T, bool>> predicateToFindExistingRecord, Func<string,bool> addRecordFunction, out bool newRecord) where T : ISimpleBaseObj
        {
            newRecord = false;

            IRummageRepository rumRepo = XPOModelModule.Container.Resolve<IRummageRepository>();

            // SingleOrDefault throws if more than one stored record matches the predicate, so the
            // predicate has to identify at most one record.
            T recordToReturn = rumRepo.GetIQuerableListOfRecords<T>(uowToGetRecordOn).Where(predicateToFindExistingRecord).SingleOrDefault();

            // Calls the add function once when the predicate finds nothing; if it fails or adds a
            // record the predicate does not match, null is returned.
            if (recordToReturn == null)
            {
                newRecord = addRecordFunction("");
                recordToReturn = rumRepo.GetIQuerableListOfRecords<T>(uowToGetRecordOn).Where(predicateToFindExistingRecord).SingleOrDefault();
            }
            return recordToReturn;
        }

        /// <summary>
        /// The record the predicate finds; when there is none, one is added holding the values the
        /// predicate compares its members with (x.A == a &amp;&amp; x.B == b) and stored at once.
        /// </summary>
        public T GetRecordAddIfDoesntExist<T>(IUnitOfWork uowToGetRecordOn, Expression<Func<T, bool>> predicateToFindExistingRecord) where T : ISimpleBaseObj
        {
            return GetRecordAddIfDoesntExist(uowToGetRecordOn, predicateToFindExistingRecord, false);
        }

        /// <summary>
        /// As the two argument form; every caller passes false for alwaysGetFromDb.
        /// </summary>
        public T GetRecordAddIfDoesntExist<T>(IUnitOfWork uowToGetRecordOn, Expression<Func<T, bool>> predicateToFindExistingRecord, bool alwaysGetFromDb) where T : ISimpleBaseObj
        {
            return GetRecordAddIfDoesntExist(uowToGetRecordOn, predicateToFindExistingRecord, s => AddRecordMatching(predicateToFindExistingRecord));
        }

        /// <summary>
        /// Stores, in a unit of work of its own, a new record holding the values the predicate
        /// compares its members with; false when a unique constraint shows it is already stored.
        /// </summary>
        private bool AddRecordMatching<T>(Expression<Func<T, bool>> predicateToFindExistingRecord) where T : ISimpleBaseObj
        {
            using (IUnitOfWork unitOfWork = GetNewUnitOfWork())
            {
                T newRecord = CreateRecord<T>(unitOfWork);
                SetComparedValues(predicateToFindExistingRecord.Body, newRecord, unitOfWork);
                newRecord.Save();
                try
                {
                    unitOfWork.CommitChanges();
                }
                catch (ConstraintViolationException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets each member the condition compares with a value (joined by &amp;&amp;) to that value;
        /// a record given as a value is taken from the record's unit of work.
        /// </summary>
        private static void SetComparedValues(Expression condition, object record, IUnitOfWork unitOfWork)
        {
            BinaryExpression binary = (BinaryExpression)condition;
            if (binary.NodeType == ExpressionType.AndAlso)
            {
                SetComparedValues(binary.Left, record, unitOfWork);
                SetComparedValues(binary.Right, record, unitOfWork);
                return;
            }
            PropertyInfo property = (PropertyInfo)((MemberExpression)binary.Left).Member;
            object value = Expression.Lambda(binary.Right).Compile().DynamicInvoke();
            ISimpleBaseObj otherRecord = value as ISimpleBaseObj;
            if (otherRecord != null)
            {
                value = unitOfWork.GetObjectByKey(value.GetType(), otherRecord.Oid);
            }
            property.SetValue(record, value, null);
        }

        /// <summary>
        /// This method will retreive a list of records from the database that is of the type form the generics.
        /// It is used to query the database to get a list of records.
        /// </summary>
        /// <typeparam name="T">The type of record to retreive from the database.</typeparam>
        /// <returns></returns>
        public IQueryable<T> GetIQuerableListOfRecords<T>() where T : Utils.Interfaces.Repository.ISimpleBaseObj
        {
            // Overloads without a unit of work use the XPO default session, which must be a unit
            // of work or this cast throws.
            return GetIQuerableListOfRecords<T>((IUnitOfWork)DevExpress.Xpo.XpoDefault.Session);
        }

        /// <summary>
        /// This method will retreive a list of records from the database that is of the type form the generics.
        /// It is used to query the database to get a list of records.
        /// </summary>
        /// <typeparam name="T">The type of record to retreive from the database.</typeparam>
        /// <param name="unitOfWork">The object that contains the open connection to the database</param>
        /// <returns></returns>
        public IQueryable<T> GetIQuerableListOfRecords<T>(IUnitOfWork unitOfWork) where T : Utils.Interfaces.Repository.ISimpleBaseObj
        {
            // Unity builds the query, and the "session" override has to match the constructor
            // parameter name of the registered type.
            return XPOModelModule.Container.Resolve<IQueryable<T>>(
                new ParameterOverride("session", unitOfWork)
                );
        }

        /// <summary>
        /// This method will create a new record of type T in memory, and associate it with the current unit of work.
        /// </summary>
        /// <typeparam name="T">The type of record to be creatred.</typeparam>
        /// <returns></returns>
        public T CreateRecord<T>() where T : Utils.Interfaces.Repository.ISimpleBaseObj
        {
            return this.CreateRecord<T>((IUnitOfWork)DevExpress.Xpo.XpoDefault.Session);
        }

        /// <summary>
        /// This method will create a new record of type T in memory, and associate it with the provided unit of work.
        /// </summary>
        /// <typeparam name="T">The type of record to be creatred.</typeparam>
        /// <param name="unitOfWork">The unit of work that the new record will be attached to. This is the object that contains the open connection to the database.</param>
        /// <returns></returns>
        public T CreateRecord<T>(IUnitOfWork unitOfWork)
                                        where T : Utils.Interfaces.Repository.ISimpleBaseObj
        {
            return XPOModelModule.Container.Resolve<T>(new ParameterOverride("session", unitOfWork));
        }

        /// <summary>
        /// This method will write all changes made to the record to the database.
        /// SaveRecord will automatically perform a CommitTransaction after the save of the record.
        /// </summary>
        public void SaveRecord<T>(T record) where T : Utils.Interfaces.Repository.ISimpleBaseObj
        {
            SaveRecord(record, true);
        }

        public void SaveRecord<T>(T record, bool comitAfterSave) where T : Utils.Interfaces.Repository.ISimpleBaseObj
        {
            (record as BaseObj).Save(); 
            if (comitAfterSave)
            {
                (record as BaseObj).Session.CommitTransaction();
            }
        }

        public void PurgeAllRecords(IUnitOfWork unitOfWork)
        {
            unitOfWork.PurgeDeletedObjectsLANTENO();
        }

        public void DeleteAllRecordsInTable<T>() where T : Utils.Interfaces.Repository.ISimpleBaseObj
        {
            this.DeleteAllRecordsInTable<T>((IUnitOfWork)DevExpress.Xpo.XpoDefault.Session, true);
        }

        public void DeleteAllRecordsInTable<T>(IUnitOfWork unitOfWork, bool comitAfterSave) where T : Utils.Interfaces.Repository.ISimpleBaseObj
        {
            IQueryable<T> recordsToDelete = XPOModelModule.Container.Resolve<IQueryable<T>>(new ParameterOverride("session", unitOfWork));
            // Every row is loaded into memory before deleting, so large tables cost one object per
            // row.
            unitOfWork.Delete(recordsToDelete.ToList());
            if (comitAfterSave)
            {
                unitOfWork.CommitTransaction();
            }
        }


        public IUnitOfWork GetNewUnitOfWork()
        {
            return XPOModelModule.Container.Resolve<IUnitOfWork>();
        }

        #endregion
        #region Settings
        public ISettingItem<T> GetSetting<T>(RummageSettingEnum setting, bool readFromLowerLevelIfNotFound, SettingLevel settingLevel, bool createIfMissing)
        {
            return GetSetting<T>(setting, readFromLowerLevelIfNotFound, settingLevel, (IUnitOfWork)DevExpress.Xpo.XpoDefault.Session, createIfMissing);
        }
        public ISettingItem<T> GetSetting<T>(RummageSettingEnum setting, bool readFromLowerLevelIfNotFound, SettingLevel settingLevel,IUnitOfWork unitOfWork, bool createIfMissing)
        {
            try
            {
                ISettingBaseItem settings = null;

                // Settings are matched by the enum member's name as text and by level, so renaming
                // an enum member stops its stored rows from being found.
                List<ISettingBaseItem> listOfSettings =
                    GetIQuerableListOfRecords<ISettingBaseItem>(unitOfWork).Where(
                        x =>
                        x.Name == setting.ToString()
                        &&
                        x.SettingLevel == settingLevel
                        ).ToList();


                if ((listOfSettings == null)
                    || (listOfSettings.Count == 0))
                {
                    if (readFromLowerLevelIfNotFound)
                    {
                        // Fallback runs User to Workstation to Global. Global has no case, so
                        // the search ends there and goes on to the createIfMissing check.
                        switch (settingLevel)
                        {
                            case SettingLevel.Workstation:
                                // The recursive call gets the same createIfMissing, so a missing
                                // setting is created at the lowest level searched, not at the
                                // level first asked for.
                                return this.GetSetting<T>(setting,
                                                          readFromLowerLevelIfNotFound,
                                                          SettingLevel.Global,
                                                          unitOfWork,
                                                          createIfMissing);
                            case SettingLevel.User:
                                return this.GetSetting<T>(setting,
                                                          readFromLowerLevelIfNotFound,
                                                          SettingLevel.Workstation,
                                                          unitOfWork,
                                                          createIfMissing);
                        }
                    }
                    
                    // A created setting is only attached to the unit of work; nothing here saves
                    // it, so it is stored only if the caller saves or commits.
                    if (createIfMissing)
                        {
                        settings = XPOModelModule.Container.Resolve<ISettingBaseItem>(
                            new ParameterOverride("session", unitOfWork)
                            );
                        ((Setting) settings).SettingType = typeof (T);

                        settings.SettingLevel = settingLevel;
                        settings.Name = setting.ToString();
                        return new SettingBaseItemWrapper<T>(settings);
                    }
                }
                else if (listOfSettings.Count == 1)
                {
                    settings = listOfSettings[0];

                    return new SettingBaseItemWrapper<T>(settings);
                }
                else
                {
                    // Two or more rows with the same name and level are treated as an error; this
                    // is caught below and the method returns null.
                    throw new Exception("Duplicate setting");
                }
            }
            catch (Exception e)
            {
                // Every failure in the lookup is reported here and then falls through to return
                // null, so callers must handle a null setting.
                LantenoExceptionHandlerCore.UnexpectedExceptionEncountered("Lanteno.Rummage.Model.Helpers.Repository", "GetSetting", "1", e);
            }
            // Also reached when nothing is found and createIfMissing is false.
            return null;
        }
        #endregion

        private IListRefresher fListRefresher;
        public IListRefresher ListRefresher
        {
            get
            {
                // A ListRefresher is created the first time it is read, so the getter never
                // returns null; assigning null just defers creation to the next read.
                if (null == fListRefresher)
                {
                    fListRefresher = new ListRefresher();
                }
                return fListRefresher;
            }
            set
            {
                if (fListRefresher != value)
                {
                    fListRefresher = value;
                }
            }
        }

        public IQueryable<T> GetIQuerableListOfRecordsFilteredByType<T>(IUnitOfWork unitOfWork, ITypeTag tagType) where T : IBaseTag
        {
            IQueryable<T> workingEnumerable = XPOModelModule.Container.Resolve<IQueryable<T>>(
                new ParameterOverride("session", unitOfWork));


            return workingEnumerable.Where(X => ((BaseTag)(object)X).TypeOfTag == tagType);
        }

        public IQueryable<T> GetIQuerableListOfRecordsFilteredByFile<T>(IUnitOfWork unitOfWork, IFileLink fileLink) where T : ITagAssociation
        {
            IQueryable<T> workingEnumerable = XPOModelModule.Container.Resolve<IQueryable<T>>(
                new ParameterOverride("session", unitOfWork));


            // Tag associations are matched to the file by object reference, which XPO turns into a
            // comparison on the key.
            return workingEnumerable.Where(X => ((TagAssociation)(object)X).FileToBeAssociatedWith == fileLink);
        }

        public Lanteno.Utils.Interfaces.Lists.IItemsProvider<IBaseTag> GetTagProvider<T>()
        {
            // The type parameter is not used; every call returns a new provider built with the
            // same argument.
            return new Lanteno.Rummage.Model.ListProviders.TagProvider(10);
        }

        #region Connection
        public void Dispose()
        {
            // Both the connection and the data layer are static in ConnectionHelper, so disposing
            // any Repository closes the connection every instance shares.
            if (ConnectionHelper.DataLayer != null)
                {
                if (ConnectionHelper.DataLayer.Connection != null)
                    {
                        ConnectionHelper.DataLayer.Connection.Close();
                    }
                if (ConnectionHelper.DataLayer.Connection != null)
                    {
                        ConnectionHelper.DataLayer.Connection.Dispose();
                    }
                    ConnectionHelper.DataLayer.Dispose();
                }
        }
        #endregion

        #region Static Methods

        public static List<T> PopulateObjectsWithValues<T>(string[] propertyOrder, DevExpress.Xpo.DB.SelectedData data, IUnitOfWork uow)
        {
            PropertyInfo[] properties = typeof (T).GetProperties();
            List<T> recordsToReturn = new List<T>();
            if (data == null)
            {
                return recordsToReturn;
            }
            // Only the first result set is read; any further result sets in data are ignored.
            foreach (DevExpress.Xpo.DB.SelectStatementResultRow row in data.ResultSet[0].Rows)
            {
                T newObject = Activator.CreateInstance<T>();
                // If T has a property of type IUnitOfWork, it gets the supplied unit of work; only
                // the first such property is set.
                var iUOWProp = properties.FirstOrDefault(p => p.PropertyType == typeof(IUnitOfWork));
                if (iUOWProp != default(PropertyInfo))
                {
                    iUOWProp.SetValue(newObject, uow, null);
                }
                // propertyOrder must have at least as many entries as each row has values, because
                // the name for column i comes from propertyOrder[i].
                for (int i = 0; i < row.Values.Length; i++)
                {
                    //Finds the propertyinfo of the class, by finding the PropertyInfo which has the same name as the sql data returned.
                    var propInfo = properties.FirstOrDefault(pi => pi.Name.ToLower() == propertyOrder[i].ToLower());
                    //If no property was found skip it.
                    if(propInfo == default(PropertyInfo))
                    {
                        continue;
                    }
                    //Everything past this point requires the sql value to be non null.
                    if(row.Values[i] == null)
                    {
                        continue;
                    }
                    //If the Type is an enumeration cast the sql string to an enum
                    if (typeof(System.Enum).IsAssignableFrom(propInfo.PropertyType))
                    { 
                        // The enum is parsed from the value's text, so the stored text must be a
                        // member name or a number string; anything else throws.
                        propInfo.SetValue(newObject, Enum.Parse(propInfo.PropertyType, row.Values[i].ToString()), null);
                    }
                    //In the case of a long and decimal the sql server will report decimals that show up as longs, leaving those values null until I cast them long.
                    else if(row.Values[i].GetType() == typeof(decimal) && propInfo.PropertyType == typeof(long))
                    {
                        // Convert.ToInt64 rounds a decimal to the nearest whole number, so 2.5
                        // becomes 2 and 3.5 becomes 4.
                        propInfo.SetValue(newObject, Convert.ToInt64(row.Values[i]), null);
                    }
                    //In the case of long and int MySql will always return a decimal and a long will occur in the case above so a cast is neccessary for int properties.
                    else if (row.Values[i].GetType() == typeof(long) && propInfo.PropertyType == typeof(int))
                    {
                        propInfo.SetValue(newObject, Convert.ToInt32(row.Values[i]), null);
                    }
                    else
                    {
                        // Any other type pairing is assigned as it is and throws if the value's
                        // type cannot be assigned to the property.
                        propInfo.SetValue(newObject, row.Values[i], null);
                    }
                }

                recordsToReturn.Add(newObject);
            }

            return recordsToReturn;
        }

        public static string ResultsTableName = "ResultsTable";

        public static void CreateTemporaryTable(IUnitOfWork unitOfWork, string tableName)
        {
            // The table is created only if it does not already exist, so an existing table with
            // the same name keeps its old columns and rows.
            unitOfWork.ExecuteNonQuery("Create Temp Table if not exists " + tableName + " (OID INT NOT NULL UNIQUE, FileHash CHAR NOT NULL UNIQUE)");
        }

        public static void CreateTemporaryTableWithoutOID(IUnitOfWork unitOfWork, string tableName)
        {
            unitOfWork.ExecuteNonQuery("Create Temp Table if not exists " + tableName + " (FileHash CHAR NOT NULL UNIQUE)");
        }
        public static void DropTemporaryTable(IUnitOfWork unitOfWork, string tableName)
        {
            // Nothing happens if the table does not exist, so calling this twice is harmless.
            unitOfWork.ExecuteNonQuery("drop Table if exists " + tableName);
        }

        public static void RecreateTemporaryTable(IUnitOfWork unitOfWork, string tableName)
        {
            // Dropping and creating inside one transaction means the table is either replaced with
            // an empty one or left as it was.
            unitOfWork.ExecuteNonQuery(string.Format("BEGIN TRANSACTION; drop Table if exists {0}; Create Temp Table if not exists {0} (OID INT NOT NULL UNIQUE, FileHash CHAR NOT NULL UNIQUE); COMMIT TRANSACTION;", tableName));
        }

        public string StoreIdsInTempTable(List<string> listOfIds)
        {
            // The table is created on a fresh unit of work; callers get back only the name, so the
            // table belongs to the connection that unit of work uses.
            IUnitOfWork unitOfWork = GetNewUnitOfWork();

            // The GUID is wrapped in brackets so its hyphens are read as part of one table name,
            // and each call gets its own table.
            string tempTableName = "[" + System.Guid.NewGuid().ToString().Trim() + "]";
            CreateTemporaryTableWithoutOID(unitOfWork, tempTableName);

            // Distinct matters because FileHash is declared UNIQUE; a repeated ID would make the
            // insert fail.
            foreach (string id in listOfIds.Distinct())
                {
                // Each ID is trimmed and its single quotes are doubled so it can sit inside the
                // quoted SQL literal, e.g. O'Brien becomes 'O''Brien'.
                unitOfWork.ExecuteScalar("insert into " + tempTableName + " (FileHash) VALUES ('" + id.Trim().Replace("'", "''") + "')");
                }

            return tempTableName;
        }
        #endregion

    }

    public static class ImportFilesIntoSystem
    {
        public static IFileLink CreateFileLinkRecord(FileInfo fi)
        {
            if (fi == null)
            {
                throw new IOException("File being added is null");
            }
            // The file must exist when the link is made; a missing file throws here and no record
            // is created.
            if (!fi.Exists)
            {
                throw new IOException("File (" + fi.FullName + ") being added does not exist");
            }
            // The link is created without a unit of work, and the full path is stored exactly as
            // given, not converted to upper case.
            return new FileLink()
                       {
                           OriginalFileLocation = Path.GetDirectoryName(fi.FullName),
                           OriginalName = Path.GetFileName(fi.FullName),
                           OriginalExtension = Path.GetExtension(fi.FullName),
                           FileFullPathAndNameInUCase = fi.FullName
                       };
        }


    }
    #endregion
}
