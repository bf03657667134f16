namespace  Lanteno.Utils.Interfaces.Repository
{
    /// <summary>
    /// An interface to be able to pass around a connection object easier and pass it to an application...
    /// </summary>
    public interface IDBConnectionInfo
    {
        /// <summary>
        /// Database Name
        /// </summary>
        string DBName { get; set; }

        /// <summary>
        /// What is the location of the database, i.e. c:\dbase\nameofdb.m09 whatever nameofdb.connectionstring contains...
        /// </summary>
        string DBLocation { get; set; }

        /// <summary>
        /// What type of db store is in use eidher DataStoreType.MssqlCompact or DataStoreType.Mssql at present xpo only supports these 2.
        /// </summary>
        DataStoreType DBStoreType { get; set; }
    }
}
