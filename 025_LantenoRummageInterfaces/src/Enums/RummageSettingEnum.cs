namespace Lanteno.Rummage.Interfaces.Enums
{
    /// <summary>
    /// The Rummage settings kept in the repository; a setting is stored under its member name
    /// </summary>
    public enum RummageSettingEnum
    {
        /// <summary>
        /// Most threads deleting files at once
        /// </summary>
        MaxThreadsProcessingDeletingFilesQueue,

        /// <summary>
        /// Most threads backing up files at once
        /// </summary>
        MaxThreadsProcessingBackupFilesQueue
    }
}
