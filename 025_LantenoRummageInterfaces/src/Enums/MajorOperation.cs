namespace Lanteno.Rummage.Interfaces.Enums
{
    /// <summary>
    /// The capture operation under way, kept in the settings so an unfinished one is resumed
    /// </summary>
    public enum MajorOperation
    {
        /// <summary>
        /// Nothing under way
        /// </summary>
        NoAction,

        /// <summary>
        /// Nothing under way since the last run finished
        /// </summary>
        Empty,

        /// <summary>
        /// Scan every chosen folder again
        /// </summary>
        FullRescan,

        /// <summary>
        /// Load the data of changed files
        /// </summary>
        LoadDataFromChanged,

        /// <summary>
        /// Work through the capture stages
        /// </summary>
        Indexing
    }
}
