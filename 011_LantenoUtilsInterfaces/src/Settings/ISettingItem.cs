using System;
using System.ComponentModel;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Enums;

namespace Lanteno.Utils.Interfaces.Settings
{
    /// <summary>
    /// This is a persistent object for storing settings in the db
    /// The setting can be at uiser,workstation or global
    /// Settings are stored by name in the db.
    /// </summary>
    public interface ISettingBaseItem : ISimpleBaseObj 
    {
        /// <summary>
        /// Used to link to inerhited classes
        /// </summary>
        object SettingValueAsObject { get; set; }

        /// <summary>
        /// Property to determine which level a setting is at
        /// </summary>
        SettingLevel SettingLevel { get; set; }

        /// <summary>
        /// Returns the settings section
        /// </summary>
        string SettingSection { get; }

        /// <summary>
        /// A general description of the setting and what it does
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// The called name
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Save the current value to the database
        /// </summary>
        void SerializeSetting();

        /// <summary>
        /// Read the current value from the database
        /// </summary>
        /// <returns></returns>
        object DeSerializeSetting();

        /// <summary>
        /// Returns the type of setting
        /// </summary>
        Type SettingType { get; set; }

        /// <summary>
        /// Returns the Value of the Setting as an xml string
        /// </summary>
        string SettingAsXML { get; set; }

        /// <summary>
        /// What should we display this item as?
        /// </summary>
        SettingItemUIType UiType { get; set; }

        /// <summary>
        /// What list should we use for this setting item? typically used when UI type is enum.
        /// </summary>
        string[] ListSource { get; set; }
    }

    /// <summary>
    /// This is a strongly typed wrapper around the persistent object for storing settings in the db
    /// The setting can be at uiser,workstation or global
    /// Settings are stored by name in the db.
    /// </summary>
    public interface ISettingItem<T> : ISettingBaseItem
    {
        /// <summary>
        /// Returns the base class so we can serialize it.
        /// </summary>
        ISettingBaseItem BaseSettingItem { get; set; }

        /// <summary>
        /// Returns the value of the setting cast as the expectedType
        /// </summary>
        T SettingValue { get; set; }                
    }
}
