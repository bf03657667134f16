using System.Collections.Concurrent;
using System.IO;

namespace Lanteno.Utils.SimpleFiles
{
    /// <summary>
    /// A folder met by <see cref="EnumerateFolders"/>, with the reasons it was left out and the
    /// counts of its file extensions.
    /// </summary>
    public class FolderWithDetails
    {
        public FolderWithDetails(DirectoryInfo folder)
        {
            Folder = folder;
        }

        public DirectoryInfo Folder { get; private set; }

        public bool ExcludedAsHidden { get; set; }
        public bool ExcludedAsTemporary { get; set; }
        public bool ExcludedAsSystem { get; set; }
        public bool ExcludedAsContainsWindowsOrProgramFilesName { get; set; }
        public bool ExcludedAsInExcludeFolder { get; set; }

        /// <summary>
        /// Left out for what it holds (empty, or programs only); its subfolders are still walked.
        /// </summary>
        public bool ExcludedRelatedToContents { get; set; }

        /// <summary>
        /// Left out with everything below it: hidden, temporary, system, a Windows or Program Files
        /// name, or on the exclude list.
        /// </summary>
        public bool Excluded
        {
            get
            {
                return ExcludedAsHidden || ExcludedAsTemporary || ExcludedAsSystem
                    || ExcludedAsContainsWindowsOrProgramFilesName || ExcludedAsInExcludeFolder;
            }
        }

        /// <summary>
        /// Upper-case extension (with its dot) to the number of files directly in the folder.
        /// </summary>
        public ConcurrentDictionary<string, int> FileExtensionsWithCount { get; set; }

        /// <summary>
        /// As <see cref="FileExtensionsWithCount"/>, with the parent folder's own counts added.
        /// </summary>
        public ConcurrentDictionary<string, int> FileExtensionsWithCountIncParents { get; set; }
    }
}
