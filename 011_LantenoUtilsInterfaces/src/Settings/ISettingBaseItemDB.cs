/*
 * Declares a setting record's value, type, level, section, name, description, UI type, XML text
 * and integer Oid, plus parameterless serialize and deserialize members.
 */
using System;
using Lanteno.Utils.Interfaces.Enums;

namespace Lanteno.Utils.Interfaces.Settings
{
    public interface ISettingBaseItemDB
    {
        object SettingValueAsObject { get; set; }

        SettingLevel SettingLevel { get; set; }
        string SettingSection { get; set; }
        string Description { get; set; }
        string Name { get; set; }

        void SerializeSetting();
        object DeSerializeSetting();

        Type SettingType { get; set; }

        string SettingAsXML { get; set; }
        SettingItemUIType UiType { get; set; }

        int Oid { get; set; }
     
    }
}
