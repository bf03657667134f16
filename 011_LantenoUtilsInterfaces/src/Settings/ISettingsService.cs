using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Settings
{
    /// <summary>
    /// Interface for loading the usersettings.dll strongly typed settings.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Get all the settings
        /// </summary>
        /// <returns></returns>
        IList<ISettingBaseItem> GetAllSettings();

        /// <summary>
        /// Get a setting by its name, which is unique
        /// </summary>
        /// <param name="name">What is the name of the setting</param>
        /// <returns>A setting base item which can be interogated for its type to determine the return type</returns>
        ISettingBaseItem GetSettingByName(string name);

        /// <summary>
        /// Reset the setting to the new value and save it to the data store
        /// </summary>
        /// <param name="setting">The setting we want to alter</param>
        /// <param name="newValue">The new value</param>
        void UpdateSetting(ISettingBaseItem setting, object newValue);

        /// <summary>
        /// Save all settings in one hit
        /// </summary>
        void SaveAllSettings();
    }
}
