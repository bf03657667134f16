namespace Lanteno.Rummage.Interfaces.Enums
{
    /// <summary>
    /// What happened to a file since the last scan. Stored as a number in the FileChangeState
    /// column of FileForAnalysis and FileImport, where the SQL writes 0 (unchanged), 1 (new),
    /// 2 (changed, renamed or moved) and 3 (deleted).
    /// </summary>
    public enum EnumFileChangeState
    {
        /// <summary>
        /// A new file queued for import
        /// </summary>
        NEW_TMP_FILE = 1,

        /// <summary>
        /// A deleted file: its records are replaced, it gets no related tags
        /// </summary>
        NeedsReplaced = 3,

        /// <summary>
        /// Left out of the related-tag and thumbnail work, like a deleted file
        /// </summary>
        ThumbNailCreated = 3
    }
}
