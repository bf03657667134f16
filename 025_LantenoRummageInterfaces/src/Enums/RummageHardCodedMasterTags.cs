namespace Lanteno.Rummage.Interfaces.Enums
{
    /// <summary>
    /// The master tags Rummage makes for itself. The member name, with '_' turned into a space, is
    /// the text of the stored master tag, so renaming a member makes a new master tag.
    /// </summary>
    public enum RummageHardCodedMasterTags
    {
        /// <summary>
        /// File types
        /// </summary>
        FileType,

        /// <summary>
        /// Parent of the file extension tags (.DOC, .JPG ...)
        /// </summary>
        FileExtensionType,

        /// <summary>
        /// Locations
        /// </summary>
        Locations,

        /// <summary>
        /// Parent of the location tags made from the folders of captured files
        /// </summary>
        FilesLocationsSpecialTags,

        /// <summary>
        /// Parent of the folder tags linked to captured files
        /// </summary>
        MasterFolders,

        /// <summary>
        /// Years
        /// </summary>
        YearType,

        /// <summary>
        /// Parent of the dynamic date groups (yesterday, last week ...)
        /// </summary>
        Date,

        /// <summary>
        /// A date range picked by the user, never stored
        /// </summary>
        CustomDateGroup,

        /// <summary>
        /// Labels
        /// </summary>
        Labels,

        /// <summary>
        /// Parent of the name tags of people
        /// </summary>
        People,

        /// <summary>
        /// Parent of the tags made from imported contacts
        /// </summary>
        Contacts,

        /// <summary>
        /// Parent of the tags the user makes
        /// </summary>
        CustomTags
    }
}
