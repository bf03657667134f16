/*
 * Defines internal negative integer codes that name the steps of a file import's database
 * operations.
 */
using Lanteno.Utils.LoggingCore;
using Lanteno.Utils.SimpleFiles;
using Lanteno.Rummage.Business;
using Lanteno.Rummage.Interfaces;
using Lanteno.Utils.Data;
using Lanteno.Utils.ProgramDetectors;
using Lanteno.Utils.TaskControl;

namespace Lanteno.Rummage.Business
{
    /// <summary>
    /// Every value is explicit and negative, and the numeric order differs from the declaration
    /// order, so reordering members changes no value.
    /// </summary>
    internal enum FileImportDBOperationEnum
    {
        FileBackedUp = -5,
        FileHashed = -7,
        FileCompression = -11,
        FileLinkCreation = -3,
        CreatedNTFSLink = -6,
        FileTagging = -4,
        FileIndexed = -9,
        FileCleanedUp = -8,
        CreatedRequiredSupportingRecords = -2,
        CreatedThumbnail = -10,
        FileDeleted = -12
    }
}
