using System;
using Lanteno.Rummage.Interfaces.Enums;

namespace Lanteno.Rummage.Interfaces.Other
{
    /// <summary>
    /// The settings of the file scan and capture
    /// </summary>
    public interface IFileIndexAndCaptureSettings
    {
        /// <summary>
        /// The capture operation under way
        /// </summary>
        MajorOperation CurrentMajorOperation { get; set; }

        /// <summary>
        /// The step of the capture operation under way
        /// </summary>
        MinorOperation CurrentMinorOperation { get; set; }

        /// <summary>
        /// When all the drives were last fully scanned (UTC); null if never
        /// </summary>
        DateTime? LastUTCDateTimeDrivesFullyScanned { get; set; }

        /// <summary>
        /// Folders the user added to the scan, ';' separated
        /// </summary>
        string UserDefinedFoldersToScan { get; set; }

        /// <summary>
        /// Folders the user left out of the scan, ';' separated
        /// </summary>
        string UserDefinedFoldersNotToScan { get; set; }

        /// <summary>
        /// Scan the folders Rummage picks by default?
        /// </summary>
        bool? UseDefaultRummageFolderScan { get; set; }

        /// <summary>
        /// Leave out the folders Rummage leaves out by default?
        /// </summary>
        bool UseDefaultRummageFolderExcludes { get; set; }

        /// <summary>
        /// Use the quick scan?
        /// </summary>
        bool? UseQuickScan { get; set; }

        /// <summary>
        /// File extensions the capture skips
        /// </summary>
        string FileExtensionsIgnoredByCapture { get; set; }

        /// <summary>
        /// Keep the whole text of a file in the text index, not only the index of it?
        /// </summary>
        bool StoreCompleteTextInLuceneIndex { get; }
    }
}
