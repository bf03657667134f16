namespace Lanteno.Utils.Interfaces
{
    /// <summary>
    /// Enum for Data Providers
    /// </summary>
    public enum DataStoreType
    {
        /// <summary>
        /// For MS Sql 2000 and above
        /// </summary>
        Mssql,
        /// <summary>
        /// Used for writing Sql Compact
        /// </summary>
        MssqlCompact,
        /// <summary>
        /// For My Sql 3.23.x and above
        /// </summary>
        Mysql,
        /// <summary>
        /// For Use with Microsoft Access
        /// </summary>
        Access,
        /// <summary>
        /// For Sybase Database
        /// </summary>
        Sybase,
        /// <summary>
        /// For Oracle
        /// </summary>
        Oracle, 
        /// <summary>
        /// SQLLite
        /// </summary>
        SQLLite,
    }
}
