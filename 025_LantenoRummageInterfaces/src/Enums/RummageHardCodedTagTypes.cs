namespace Lanteno.Rummage.Interfaces.Enums
{
    /// <summary>
    /// The tag types Rummage makes for itself. The member name, with '_' turned into a space, is
    /// the stored type name.
    /// </summary>
    public enum RummageHardCodedTagTypes
    {
        /// <summary>
        /// Type of the master tags
        /// </summary>
        MasterTag,

        /// <summary>
        /// Documents
        /// </summary>
        Document,

        /// <summary>
        /// File extension
        /// </summary>
        FileExtension,

        /// <summary>
        /// Extension of a common office document
        /// </summary>
        CoreFileExtensionType,

        /// <summary>
        /// Extension of a common picture, video or sound file
        /// </summary>
        PictureVideoSoundExtensionType,

        /// <summary>
        /// Any other extension
        /// </summary>
        UnclassifiedFileExtensionTypes,

        /// <summary>
        /// Location of captured files
        /// </summary>
        FileLocation,

        /// <summary>
        /// Folder
        /// </summary>
        FolderType,

        /// <summary>
        /// Text of a folder
        /// </summary>
        DirectoryText,

        /// <summary>
        /// Text of a full file name
        /// </summary>
        FullFileNameText,

        /// <summary>
        /// First names of people
        /// </summary>
        FirstNames,

        /// <summary>
        /// Last names of people
        /// </summary>
        LastNames,

        /// <summary>
        /// Full names of people
        /// </summary>
        FullNames,

        /// <summary>
        /// First name of a contact
        /// </summary>
        Contact_First_Name,

        /// <summary>
        /// Second name of a contact
        /// </summary>
        Contact_Second_Name,

        /// <summary>
        /// Tokens of a contact
        /// </summary>
        EmailTokenCollection,

        /// <summary>
        /// Tags the user makes
        /// </summary>
        CustomTagType
    }
}
