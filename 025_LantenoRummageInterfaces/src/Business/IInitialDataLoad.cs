using System.Collections.Generic;

namespace Lanteno.Rummage.Interfaces.Business
{
    /// <summary>
    /// Loads the data Rummage starts from
    /// </summary>
    public interface IInitialDataLoad
    {
        /// <summary>
        /// The folders whose files Rummage keeps
        /// </summary>
        /// <returns>Full paths of the folders</returns>
        List<string> FoldersToScan();

        /// <summary>
        /// Scan the folders and queue in FileImport the files that are new, changed, moved or
        /// deleted since the last scan
        /// </summary>
        void LoadData();
    }
}
