namespace Lanteno.Rummage.Interfaces.Enums
{
    /// <summary>
    /// The step of the capture operation under way
    /// </summary>
    public enum MinorOperation
    {
        /// <summary>
        /// No step
        /// </summary>
        None,

        /// <summary>
        /// The operation has just been asked for
        /// </summary>
        Start,

        /// <summary>
        /// Getting ready to scan
        /// </summary>
        Init,

        /// <summary>
        /// Reading the names from the OS index
        /// </summary>
        GetOSIndexNames,

        /// <summary>
        /// Looking for new files
        /// </summary>
        FindNewFiles,

        /// <summary>
        /// Looking for changed and deleted files
        /// </summary>
        FindFileChanges,

        /// <summary>
        /// Working through the files found
        /// </summary>
        DoAlgorythmicPartForFiles,

        /// <summary>
        /// All steps done
        /// </summary>
        Done
    }
}
