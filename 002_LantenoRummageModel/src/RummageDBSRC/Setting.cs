using System;
using System.IO;
using System.Xml.Serialization;
using DevExpress.Xpo;
using Lanteno.Utils.Interfaces.Enums;
using Lanteno.Utils.Interfaces.Settings;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored setting: one row per name and level, its value kept as XML of its type.
    /// </summary>
    public class Setting : BaseObj, ISettingBaseItem
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public Setting(Session session)
            : base(session)
        {
        }

        #region Properties
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue("Name", ref fName, value); }
        }

        public string Description
        {
            get { return fDescription; }
            set { SetPropertyValue("Description", ref fDescription, value); }
        }

        public SettingLevel SettingLevel
        {
            get { return fSettingLevel; }
            set { SetPropertyValue("SettingLevel", ref fSettingLevel, value); }
        }

        /// <summary>
        /// The section the setting is listed under: its level.
        /// </summary>
        public string SettingSection
        {
            get { return SettingLevel.ToString(); }
        }

        public SettingItemUIType UiType
        {
            get { return fUiType; }
            set { SetPropertyValue("UiType", ref fUiType, value); }
        }

        /// <summary>
        /// The value as XML; a new XML read from the store replaces the value worked out before.
        /// </summary>
        public string SettingAsXML
        {
            get { return fSettingAsXML; }
            set
            {
                if (SetPropertyValue("SettingAsXML", ref fSettingAsXML, value) && IsLoading)
                {
                    fSettingValue = null;
                }
            }
        }

        /// <summary>
        /// The type of the value, stored as its assembly qualified name.
        /// </summary>
        public string SettingTypeName
        {
            get { return fSettingTypeName; }
            set { SetPropertyValue("SettingTypeName", ref fSettingTypeName, value); }
        }

        [NonPersistent]
        public Type SettingType
        {
            get { return SettingTypeName == null ? null : Type.GetType(SettingTypeName); }
            set { SettingTypeName = value == null ? null : value.AssemblyQualifiedName; }
        }

        /// <summary>
        /// The value; setting it stores it as XML.
        /// </summary>
        [NonPersistent]
        public object SettingValueAsObject
        {
            get
            {
                if (fSettingValue == null && SettingAsXML != null)
                {
                    fSettingValue = DeSerializeSetting();
                }
                return fSettingValue;
            }
            set
            {
                if (SetPropertyValue("SettingValueAsObject", ref fSettingValue, value))
                {
                    SerializeSetting();
                }
            }
        }

        /// <summary>
        /// The values a list setting is chosen from.
        /// </summary>
        [NonPersistent]
        public string[] ListSource { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the value into SettingAsXML (null for no value).
        /// </summary>
        public void SerializeSetting()
        {
            if (fSettingValue == null)
            {
                SettingAsXML = null;
                return;
            }
            StringWriter writer = new StringWriter();
            new XmlSerializer(SettingType).Serialize(writer, fSettingValue);
            SettingAsXML = writer.ToString();
        }

        /// <summary>
        /// The value read from SettingAsXML (null for none).
        /// </summary>
        public object DeSerializeSetting()
        {
            return SettingAsXML == null ? null : new XmlSerializer(SettingType).Deserialize(new StringReader(SettingAsXML));
        }
        #endregion

        #region Internal Implementation
        private string fName;
        private string fDescription;
        private SettingLevel fSettingLevel;
        private SettingItemUIType fUiType;
        private string fSettingAsXML;
        private string fSettingTypeName;
        private object fSettingValue;
        #endregion
    }
}
