using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Settings
{
    /// <summary>
    /// The Rummage settings, kept as Setting records in the Rummage repository under the names of
    /// <see cref="RummageSettingEnum"/>. A value is read from the user's own level, falling back to
    /// the workstation and then the global level; a value is written at the user's own level.
    /// Each read and write runs in its own unit of work, so the settings can be used from any thread.
    /// </summary>
    public class RummageSettings : IRummageSettings, ISettingsService, IFileIndexSettings, IFacebookSettings,
        IGoogleSettings, ILinkedInSettings, IFileIndexAndCaptureSettings, IParallelForEachSettings
    {
        /// <summary>
        /// The files whose text is indexed when FileExtensionsToIndex is left blank: plain text, and
        /// the PDF and Office documents the first run checks the text filters for.
        /// </summary>
        private const string DefaultFileExtensionsToIndex = ".txt;.pdf;.docx";

        private readonly IDBConnectionInfo dbConnectionInfo;
        private readonly IRummageRepository repository;
        private readonly string dbLocation;

        /// <summary>
        /// The unit of work that holds the settings handed out by GetAllSettings and
        /// GetSettingByName; SaveAllSettings and UpdateSetting commit it.
        /// </summary>
        private IUnitOfWork settingsUnitOfWork;
        private IList<ISettingBaseItem> allSettings;

        /// <summary>
        /// Settings on the given repository; dbLocation is the folder that holds the database.
        /// </summary>
        public RummageSettings(IDBConnectionInfo dbConnectionInfo, IRummageRepository repository, string dbLocation)
        {
            this.dbConnectionInfo = dbConnectionInfo;
            this.repository = repository;
            this.dbLocation = dbLocation;
        }

        #region Reading and writing a setting

        /// <summary>
        /// The value of the setting at the user's level, else at a lower level; defaultValue when
        /// the setting is stored at no level or holds no value.
        /// </summary>
        private T GetSettingValue<T>(RummageSettingEnum setting, T defaultValue)
        {
            using (IUnitOfWork unitOfWork = repository.GetNewUnitOfWork())
            {
                ISettingItem<T> settingItem = repository.GetSetting<T>(setting, true, SettingLevel.User, unitOfWork, false);
                if (settingItem == null || settingItem.SettingValueAsObject == null)
                {
                    return defaultValue;
                }
                return settingItem.SettingValue;
            }
        }

        /// <summary>
        /// Stores the value at the user's level, making the setting there if it is missing.
        /// </summary>
        private void SetSettingValue<T>(RummageSettingEnum setting, T value)
        {
            using (IUnitOfWork unitOfWork = repository.GetNewUnitOfWork())
            {
                ISettingItem<T> settingItem = repository.GetSetting<T>(setting, false, SettingLevel.User, unitOfWork, true);
                settingItem.SettingValue = value;
                settingItem.SerializeSetting();
                settingItem.Save();
                unitOfWork.CommitChanges();
            }
        }

        #endregion

        #region IRummageSettings Members

        /// <summary>
        /// May anonymous usage figures be sent? null until the user has been asked
        /// </summary>
        public bool? AllowAnonymousStatistics
        {
            get { return GetSettingValue<bool?>(RummageSettingEnum.AllowAnonymousStatistics, null); }
            set { SetSettingValue(RummageSettingEnum.AllowAnonymousStatistics, value); }
        }

        /// <summary>
        /// Identifies this user; made and stored the first time it is read
        /// </summary>
        public Guid? UniqueUserGuid
        {
            get
            {
                Guid? uniqueUserGuid = GetSettingValue<Guid?>(RummageSettingEnum.UniqueUserGuid, null);
                if (!uniqueUserGuid.HasValue)
                {
                    uniqueUserGuid = Guid.NewGuid();
                    SetSettingValue(RummageSettingEnum.UniqueUserGuid, uniqueUserGuid);
                }
                return uniqueUserGuid;
            }
        }

        /// <summary>
        /// How many times the app has been started; 0 before the first start is counted
        /// </summary>
        public int? NumberOfTimesSoftwareLoaded
        {
            get { return GetSettingValue<int?>(RummageSettingEnum.NumberOfTimesSoftwareLoaded, 0); }
            set { SetSettingValue(RummageSettingEnum.NumberOfTimesSoftwareLoaded, value); }
        }

        /// <summary>
        /// Numbers of the news articles already read, ';' separated
        /// </summary>
        public string NewsArticlesRead
        {
            get { return GetSettingValue<string>(RummageSettingEnum.NewsArticlesRead, null); }
            set { SetSettingValue(RummageSettingEnum.NewsArticlesRead, value); }
        }

        /// <summary>
        /// Names of the guidance popups already read, ';' separated; empty when none is read
        /// </summary>
        public string GuidanceRead
        {
            get { return GetSettingValue<string>(RummageSettingEnum.GuidanceRead, string.Empty); }
            set { SetSettingValue(RummageSettingEnum.GuidanceRead, value); }
        }

        /// <summary>
        /// Load the contacts of the default Outlook profile?
        /// </summary>
        public bool? LoadOutlookContacts
        {
            get { return GetSettingValue<bool?>(RummageSettingEnum.LoadOutlookContacts, null); }
            set { SetSettingValue(RummageSettingEnum.LoadOutlookContacts, value); }
        }

        /// <summary>
        /// The Backups folder of the file repository, where the capture copies files to
        /// </summary>
        public DirectoryInfo LocationOfBackups
        {
            get { return new DirectoryInfo(Path.Combine(LocationOfFileRepository.FullName, "Backups")); }
        }

        /// <summary>
        /// Folder Rummage keeps its own files in: the database folder
        /// </summary>
        public DirectoryInfo LocationOfFileRepository
        {
            get { return new DirectoryInfo(dbLocation); }
        }

        #endregion

        #region IFileIndexSettings Members

        /// <summary>
        /// Where to locate the file index directory; null leaves it to the indexer
        /// </summary>
        public DirectoryInfo IndexLocation
        {
            get
            {
                string indexLocation = GetSettingValue<string>(RummageSettingEnum.IndexLocation, null);
                return string.IsNullOrEmpty(indexLocation) ? null : new DirectoryInfo(indexLocation);
            }
            set { SetSettingValue(RummageSettingEnum.IndexLocation, value == null ? null : value.FullName); }
        }

        /// <summary>
        /// Extensions of the files whose text is indexed, separated by ',', ';' or ' '; when left
        /// blank the preset one is used
        /// </summary>
        public string FileExtensionsToIndex
        {
            get
            {
                string fileExtensionsToIndex = GetSettingValue<string>(RummageSettingEnum.FileExtensionsToIndex, null);
                return string.IsNullOrEmpty(fileExtensionsToIndex) ? DefaultFileExtensionsToIndex : fileExtensionsToIndex;
            }
            set { SetSettingValue(RummageSettingEnum.FileExtensionsToIndex, value); }
        }

        #endregion

        #region IFacebookSettings Members

        /// <summary>
        /// Facebook authorization access token
        /// </summary>
        public string FacebookAccessToken
        {
            get { return GetSettingValue<string>(RummageSettingEnum.FacebookAccessToken, null); }
            set { SetSettingValue(RummageSettingEnum.FacebookAccessToken, value); }
        }

        /// <summary>
        /// AppId for the app key the user is currently using; a placeholder app id until one is stored
        /// </summary>
        public string AppId
        {
            get { return GetSettingValue<string>(RummageSettingEnum.AppId, "YOUR_APP_ID"); }
        }

        #endregion

        #region IGoogleSettings Members

        /// <summary>
        /// Google authorization access token
        /// </summary>
        public string GoogleAccessToken
        {
            get { return GetSettingValue<string>(RummageSettingEnum.GoogleAccessToken, null); }
            set { SetSettingValue(RummageSettingEnum.GoogleAccessToken, value); }
        }

        /// <summary>
        /// Google refresh token
        /// </summary>
        public string GoogleRefreshToken
        {
            get { return GetSettingValue<string>(RummageSettingEnum.GoogleRefreshToken, null); }
            set { SetSettingValue(RummageSettingEnum.GoogleRefreshToken, value); }
        }

        #endregion

        #region ILinkedInSettings Members

        /// <summary>
        /// Linkedin access token
        /// </summary>
        public string LinkedInAccessToken
        {
            get { return GetSettingValue<string>(RummageSettingEnum.LinkedInAccessToken, null); }
            set { SetSettingValue(RummageSettingEnum.LinkedInAccessToken, value); }
        }

        /// <summary>
        /// When the Linkedin access token was last set (UTC)
        /// </summary>
        public DateTime LinkedInContactsTokenLastRefreshed
        {
            get { return GetSettingValue<DateTime>(RummageSettingEnum.LinkedInContactsTokenLastRefreshed, DateTime.MinValue); }
            set { SetSettingValue(RummageSettingEnum.LinkedInContactsTokenLastRefreshed, value); }
        }

        #endregion

        #region IFileIndexAndCaptureSettings Members

        /// <summary>
        /// The capture operation under way
        /// </summary>
        public MajorOperation CurrentMajorOperation
        {
            get { return GetSettingValue<MajorOperation>(RummageSettingEnum.CurrentMajorOperation, MajorOperation.NoAction); }
            set { SetSettingValue(RummageSettingEnum.CurrentMajorOperation, value); }
        }

        /// <summary>
        /// The step of the capture operation under way
        /// </summary>
        public MinorOperation CurrentMinorOperation
        {
            get { return GetSettingValue<MinorOperation>(RummageSettingEnum.CurrentMinorOperation, MinorOperation.None); }
            set { SetSettingValue(RummageSettingEnum.CurrentMinorOperation, value); }
        }

        /// <summary>
        /// When all the drives were last fully scanned (UTC); null if never
        /// </summary>
        public DateTime? LastUTCDateTimeDrivesFullyScanned
        {
            get { return GetSettingValue<DateTime?>(RummageSettingEnum.LastUTCDateTimeDrivesFullyScanned, null); }
            set { SetSettingValue(RummageSettingEnum.LastUTCDateTimeDrivesFullyScanned, value); }
        }

        /// <summary>
        /// Folders the user added to the scan, ';' separated
        /// </summary>
        public string UserDefinedFoldersToScan
        {
            get { return GetSettingValue<string>(RummageSettingEnum.UserDefinedFoldersToScan, null); }
            set { SetSettingValue(RummageSettingEnum.UserDefinedFoldersToScan, value); }
        }

        /// <summary>
        /// Folders the user left out of the scan, ';' separated
        /// </summary>
        public string UserDefinedFoldersNotToScan
        {
            get { return GetSettingValue<string>(RummageSettingEnum.UserDefinedFoldersNotToScan, null); }
            set { SetSettingValue(RummageSettingEnum.UserDefinedFoldersNotToScan, value); }
        }

        /// <summary>
        /// Scan the folders Rummage picks by default?
        /// </summary>
        public bool? UseDefaultRummageFolderScan
        {
            get { return GetSettingValue<bool?>(RummageSettingEnum.UseDefaultRummageFolderScan, null); }
            set { SetSettingValue(RummageSettingEnum.UseDefaultRummageFolderScan, value); }
        }

        /// <summary>
        /// Leave out the folders Rummage leaves out by default?
        /// </summary>
        public bool UseDefaultRummageFolderExcludes
        {
            get { return GetSettingValue<bool>(RummageSettingEnum.UseDefaultRummageFolderExcludes, false); }
            set { SetSettingValue(RummageSettingEnum.UseDefaultRummageFolderExcludes, value); }
        }

        /// <summary>
        /// Use the quick scan? false until the quick scan is chosen
        /// </summary>
        public bool? UseQuickScan
        {
            get { return GetSettingValue<bool?>(RummageSettingEnum.UseQuickScan, false); }
            set { SetSettingValue(RummageSettingEnum.UseQuickScan, value); }
        }

        /// <summary>
        /// File extensions the capture skips, separated by ',', ';' or ' '
        /// </summary>
        public string FileExtensionsIgnoredByCapture
        {
            get { return GetSettingValue<string>(RummageSettingEnum.FileExtensionsIgnoredByCapture, null); }
            set { SetSettingValue(RummageSettingEnum.FileExtensionsIgnoredByCapture, value); }
        }

        /// <summary>
        /// Keep the whole text of a file in the text index? Kept unless turned off
        /// </summary>
        public bool StoreCompleteTextInLuceneIndex
        {
            get { return GetSettingValue<bool>(RummageSettingEnum.StoreCompleteTextInLuceneIndex, true); }
        }

        #endregion

        #region IParallelForEachSettings Members

        /// <summary>
        /// Most threads a parallel loop may use; 0 runs the loop on one thread
        /// </summary>
        public int MaxDegreesOfParallism
        {
            get { return GetSettingValue<int>(RummageSettingEnum.MaxDegreesOfParallism, 0); }
        }

        /// <summary>
        /// Most threads a parallel loop may use while the main window is hidden
        /// </summary>
        public int MaxDegreesOfParallismWhenInTray
        {
            get { return GetSettingValue<int>(RummageSettingEnum.MaxDegreesOfParallismWhenInTray, 0); }
        }

        #endregion

        #region ISettingsService Members

        /// <summary>
        /// Every stored setting, at every level, in a fresh unit of work that SaveAllSettings commits
        /// </summary>
        public IList<ISettingBaseItem> GetAllSettings()
        {
            settingsUnitOfWork = repository.GetNewUnitOfWork();
            allSettings = repository.GetIQuerableListOfRecords<ISettingBaseItem>(settingsUnitOfWork).ToList();
            return allSettings;
        }

        /// <summary>
        /// The stored setting of that name at the user's level, else at the workstation and then
        /// the global level; null if it is stored at no level
        /// </summary>
        public ISettingBaseItem GetSettingByName(string name)
        {
            if (settingsUnitOfWork == null)
            {
                settingsUnitOfWork = repository.GetNewUnitOfWork();
            }
            return repository.GetIQuerableListOfRecords<ISettingBaseItem>(settingsUnitOfWork)
                .Where(s => s.Name == name).ToList()
                .OrderByDescending(s => s.SettingLevel).FirstOrDefault();
        }

        /// <summary>
        /// Sets the value of a setting got from this service and stores it
        /// </summary>
        public void UpdateSetting(ISettingBaseItem setting, object newValue)
        {
            setting.SettingValueAsObject = newValue;
            setting.SerializeSetting();
            setting.Save();
            settingsUnitOfWork.CommitChanges();
        }

        /// <summary>
        /// Stores every setting got from GetAllSettings, with the values they now hold; a value is
        /// put into its XML when it is set, so a setting never read keeps its stored value
        /// </summary>
        public void SaveAllSettings()
        {
            if (allSettings == null)
            {
                return;
            }
            foreach (ISettingBaseItem setting in allSettings)
            {
                setting.Save();
            }
            settingsUnitOfWork.CommitChanges();
        }

        #endregion
    }
}
