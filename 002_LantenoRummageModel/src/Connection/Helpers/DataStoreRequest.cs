using Lanteno.Utils.Interfaces;

namespace Lanteno.Rummage.Model.Connection.Helpers
{
    /// <summary>
    /// What data store ConnectionHelper is asked to open: the folder, the store's name and its
    /// kind.
    /// </summary>
    public class DataStoreRequest
    {
        /// <summary>
        /// A null path leaves the folder to ConnectionHelper.
        /// </summary>
        public DataStoreRequest(string path, string appName)
        {
            Path = path;
            AppName = appName;
        }

        /// <summary>
        /// Folder of the store; null for the working folder.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Name of the store (its file name).
        /// </summary>
        public string AppName { get; private set; }

        /// <summary>
        /// Kind of store asked for.
        /// </summary>
        public DataStoreType RequestedType { get; set; }
    }
}
