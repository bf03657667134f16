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
        MaxThreadsProcessingBackupFilesQueue,

        /// <summary>
        /// May anonymous usage figures be sent (IRummageSettings)
        /// </summary>
        AllowAnonymousStatistics,

        /// <summary>
        /// Identifies this user (IRummageSettings)
        /// </summary>
        UniqueUserGuid,

        /// <summary>
        /// How many times the app has been started (IRummageSettings)
        /// </summary>
        NumberOfTimesSoftwareLoaded,

        /// <summary>
        /// News articles already read (IRummageSettings)
        /// </summary>
        NewsArticlesRead,

        /// <summary>
        /// Guidance popups already read (IRummageSettings)
        /// </summary>
        GuidanceRead,

        /// <summary>
        /// Load the contacts of the default Outlook profile (IRummageSettings)
        /// </summary>
        LoadOutlookContacts,

        /// <summary>
        /// Folder of the file index (IFileIndexSettings)
        /// </summary>
        IndexLocation,

        /// <summary>
        /// Extensions of the files whose text is indexed (IFileIndexSettings)
        /// </summary>
        FileExtensionsToIndex,

        /// <summary>
        /// Facebook access token (IFacebookSettings)
        /// </summary>
        FacebookAccessToken,

        /// <summary>
        /// Facebook app id (IFacebookSettings)
        /// </summary>
        AppId,

        /// <summary>
        /// Google access token (IGoogleSettings)
        /// </summary>
        GoogleAccessToken,

        /// <summary>
        /// Google refresh token (IGoogleSettings)
        /// </summary>
        GoogleRefreshToken,

        /// <summary>
        /// LinkedIn access token (ILinkedInSettings)
        /// </summary>
        LinkedInAccessToken,

        /// <summary>
        /// When the LinkedIn token was last set (ILinkedInSettings)
        /// </summary>
        LinkedInContactsTokenLastRefreshed,

        /// <summary>
        /// The capture operation under way (IFileIndexAndCaptureSettings)
        /// </summary>
        CurrentMajorOperation,

        /// <summary>
        /// The step of the capture operation under way (IFileIndexAndCaptureSettings)
        /// </summary>
        CurrentMinorOperation,

        /// <summary>
        /// When all the drives were last fully scanned (IFileIndexAndCaptureSettings)
        /// </summary>
        LastUTCDateTimeDrivesFullyScanned,

        /// <summary>
        /// Folders the user added to the scan (IFileIndexAndCaptureSettings)
        /// </summary>
        UserDefinedFoldersToScan,

        /// <summary>
        /// Folders the user left out of the scan (IFileIndexAndCaptureSettings)
        /// </summary>
        UserDefinedFoldersNotToScan,

        /// <summary>
        /// Scan the folders Rummage picks by default (IFileIndexAndCaptureSettings)
        /// </summary>
        UseDefaultRummageFolderScan,

        /// <summary>
        /// Leave out the folders Rummage leaves out by default (IFileIndexAndCaptureSettings)
        /// </summary>
        UseDefaultRummageFolderExcludes,

        /// <summary>
        /// Use the quick scan (IFileIndexAndCaptureSettings)
        /// </summary>
        UseQuickScan,

        /// <summary>
        /// File extensions the capture skips (IFileIndexAndCaptureSettings)
        /// </summary>
        FileExtensionsIgnoredByCapture,

        /// <summary>
        /// Keep the whole text of a file in the text index (IFileIndexAndCaptureSettings)
        /// </summary>
        StoreCompleteTextInLuceneIndex,

        /// <summary>
        /// Most threads a parallel loop may use (IParallelForEachSettings)
        /// </summary>
        MaxDegreesOfParallism,

        /// <summary>
        /// Most threads a parallel loop may use while in the tray (IParallelForEachSettings)
        /// </summary>
        MaxDegreesOfParallismWhenInTray
    }
}
