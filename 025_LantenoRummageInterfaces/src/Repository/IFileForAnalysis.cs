using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A working row of the comparison of a folder scan with the stored files
    /// </summary>
    public interface IFileForAnalysis : IBaseObj
    {
        /// <summary>
        /// Folder of the file
        /// </summary>
        string FilePathForImport { get; }

        /// <summary>
        /// Is this a stored file not yet found by the scan?
        /// </summary>
        bool FilePossiblyDeleted { get; }

        /// <summary>
        /// The row this row was paired with
        /// </summary>
        IFileForAnalysis PairedRecord { get; set; }
    }
}
