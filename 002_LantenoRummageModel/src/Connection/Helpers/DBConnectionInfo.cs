using Lanteno.Utils.Interfaces;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.Connection.Helpers
{
    /// <summary>
    /// Where Rummage's database is and what kind it is; the start registers one for the model
    /// module to open.
    /// </summary>
    public class DBConnectionInfo : IDBConnectionInfo
    {
        public string DBName { get; set; }

        public string DBLocation { get; set; }

        public DataStoreType DBStoreType { get; set; }
    }
}
