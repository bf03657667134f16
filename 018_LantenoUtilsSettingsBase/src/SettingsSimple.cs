/*
 * Holds one typed setting value together with its name, description, level and section, and
 * converts that value to and from an XML string with XmlSerializer built for the generic type
 * argument. SettingValue and SettingValueAsObject read and write the same backing field, so typed
 * and untyped callers see one value. SerializeSetting fills SettingAsXML from the current value,
 * and DeSerializeSetting reads that string back, so the string must be filled before it is read.
 * UiType picks an editor kind from the value's type unless one was stored explicitly.
 * PropertyChanged subscriptions are added and removed with a lock-free compare-and-swap loop.
 */
using Lanteno.Utils.Interfaces.Settings;
using System.Collections.Generic;
using System;
using Lanteno.Utils.Interfaces.Repository;
using System.ComponentModel;
using Lanteno.Utils.Interfaces.Enums;
using System.Drawing;
using Lanteno.Utils.Interfaces.Other;
using System.Xml.Serialization;
using System.IO;


namespace Lanteno.Utils.SettingsBase
{
    /// <summary>
    /// Just a quick sample of storing settings in directly into the BO objects with no WPF TextBox requirements etc. Custom Client Side settings logic fits here.
    /// </summary>
    public class SettingsSimpleBase : ISettingsService
    {


        #region ISettingsService Members

        public Interfaces.Settings.ISettingBaseItem GetSettingByName(string name)
        {
            throw new NotImplementedException();
        }

        public void UpdateSetting(Interfaces.Settings.ISettingBaseItem setting, object newValue)
        {
            throw new NotImplementedException();
        }

        public void SaveAllSettings()
        {
            throw new NotImplementedException();
        }

        public IList<Interfaces.Settings.ISettingBaseItem> GetAllSettings()
        {
            throw new NotImplementedException();
        }

        #endregion
    }



    /// <summary>
    /// Setting item whose stored value has type T; SettingType always reports typeof(T), and both
    /// the XML conversion and the inferred UiType are driven by it.
    /// </summary>
    public class SettingsSimpleBaseItem<T> : ISettingItem<T>, ISettingBaseItem, ISimpleBaseObj, INotifyPropertyChanged
    {
        private string f_Name;
        private string f_Description;
        private SettingLevel f_SettingLevel;
        private string f_SettingSection;
        /// <summary>
        /// Single store for the value, shared by SettingValue and SettingValueAsObject.
        /// </summary>
        private T f_settingValue;
        /// <summary>
        /// Serialized form of the value; it stays null until SerializeSetting runs or the
        /// SettingAsXML setter is used.
        /// </summary>
        private string f_SettingAsXML;
        private PropertyChangedEventHandler f_PropertyChanged;
        /// <summary>
        /// While this equals SettingItemUIType.Default, UiType infers the kind from T instead of
        /// returning it.
        /// </summary>
        private Lanteno.Utils.Interfaces.Enums.SettingItemUIType fUiType;
        /// <summary>
        /// Holds whatever array the caller assigns, with no copy made.
        /// </summary>
        private string[] f_ListSource;

        public SettingsSimpleBaseItem()
        {
        }

        /// <summary>
        /// Routes the initial value through the SettingValue setter, so the constructor stores it
        /// exactly as a later assignment would.
        /// </summary>
        public SettingsSimpleBaseItem(T value)
        {
            SettingValue = value;
        }

        /// <summary>
        /// Untyped access for code that does not know T; for a value-type T the getter returns a
        /// boxed copy of the field.
        /// </summary>
        public object SettingValueAsObject
        {
            get
            {
               return f_settingValue;
            }
            set
            {
                if ((object)f_settingValue != value)
                {
                    // The cast requires an object of type T: on a SettingsSimpleBaseItem<int>,
                    // assigning 5 stores 5, assigning "5" throws InvalidCastException, and
                    // assigning null throws NullReferenceException because it cannot unbox.
                    f_settingValue = (T)value;
                }
            }
        }

        #region ISettingBaseObject Members

        public string Name
        {
            get
            {
                return f_Name;
            }
            set
            {
                if (f_Name != value)
                {
                    f_Name = value;
                }
            }
        }

        public string Description
        {
            get
            {
                return f_Description;
            }
            set
            {
                if (f_Description != value)
                {
                    f_Description = value;
                }
            }
        }

        public SettingLevel SettingLevel
        {
            get
            {
                return f_SettingLevel;
            }
            set
            {
                if (f_SettingLevel != value)
                {
                    f_SettingLevel = value;
                }
            }
        }

        public string SettingSection
        {
            get
            {
                return f_SettingSection;
            }
            set
            {
                f_SettingSection = value;
            }
        }

        /// <summary>
        /// Does nothing in this class; being virtual, a derived class can override it.
        /// </summary>
        public virtual void SaveSetting()
        {

        }

        #endregion ISettingBaseObject Members

        #region ISettingObject Members

        public T SettingValue
        {
            get
            {
                return f_settingValue;
            }
            set
            {
                // The test compares object identity after a cast to object, not value equality;
                // whichever branch runs, the field ends up holding value.
                if ((object)value != (object)f_settingValue)
                {
                    f_settingValue = value;
                }
            }
        }

        /// <summary>
        /// Builds a serializer for typeof(T), writes the current value through the untyped property
        /// into an in-memory string, and stores the text in SettingAsXML. Example: an int item
        /// holding 5 produces an XML document whose int root element contains 5.
        /// </summary>
        public void SerializeSetting()
        {
            var serializer = new XmlSerializer(SettingType);
            var writer = new StringWriter();
            serializer.Serialize(writer, SettingValueAsObject);
            SettingAsXML = writer.ToString();
        }

        /// <summary>
        /// Parses SettingAsXML and returns the resulting object without assigning it to
        /// SettingValue; to restore the value a caller has to store the result itself, for example
        /// through SettingValueAsObject. If SettingAsXML is still null, the StringReader
        /// constructor throws ArgumentNullException.
        /// </summary>
        public object DeSerializeSetting()
        {
            XmlSerializer serializer = new XmlSerializer(SettingType);
            return serializer.Deserialize(new StringReader(SettingAsXML));
        }

        /// <summary>
        /// Always typeof(T), no matter what is assigned; both XML methods and the UiType inference
        /// read it.
        /// </summary>
        public Type SettingType
        {
            get
            {
                return typeof(T);
            }
            set { }
        }

        public string SettingAsXML
        {
            get
            {
                return f_SettingAsXML;
            }
            set
            {
                if (f_SettingAsXML != value)
                {
                    f_SettingAsXML = value;
                }
            }
        }

        #endregion ISettingObject Members




        #region ISettingBaseObject Members


        public ISettingBaseItem BaseSettingItem
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        #endregion

        #region ISimpleBaseObj Members

        public void AfterConstruction()
        {
            throw new NotImplementedException();
        }

        public DateTime CreatedDateTime
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public DateTime LastModifiedDateTime
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public int Oid
        {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public void Reload()
        {
            throw new NotImplementedException();
        }

        public void Save()
        {
            throw new NotImplementedException();
        }

        public void SetMemberValue(string propertyName, object newValue)
        {
            throw new NotImplementedException();
        }

        public object GetMemberValue(string propertyName)
        {
            throw new NotImplementedException();
        }

        public bool Fit(string condition)
        {
            throw new NotImplementedException();
        }

        public object EvaluateAlias(string memberName)
        {
            throw new NotImplementedException();
        }

        public object Evaluate(string expression)
        {
            throw new NotImplementedException();
        }

        public void Delete()
        {
            throw new NotImplementedException();
        }

        public bool IsDeleted
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsLoading
        {
            get { throw new NotImplementedException(); }
        }

        public ILantenoValidation BOValidator
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region ICustomTypeDescriptor Members

        public void BeginEdit()
        {
            throw new NotImplementedException();
        }

        public void CancelEdit()
        {
            throw new NotImplementedException();
        }

        public void EndEdit()
        {
            throw new NotImplementedException();
        }

        public AttributeCollection GetAttributes()
        {
            throw new NotImplementedException();
        }

        public string GetClassName()
        {
            throw new NotImplementedException();
        }

        public string GetComponentName()
        {
            throw new NotImplementedException();
        }

        public TypeConverter GetConverter()
        {
            throw new NotImplementedException();
        }

        public EventDescriptor GetDefaultEvent()
        {
            throw new NotImplementedException();
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            throw new NotImplementedException();
        }

        public object GetEditor(Type editorBaseType)
        {
            throw new NotImplementedException();
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            throw new NotImplementedException();
        }

        public EventDescriptorCollection GetEvents()
        {
            throw new NotImplementedException();
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            throw new NotImplementedException();
        }

        public PropertyDescriptorCollection GetProperties()
        {
            throw new NotImplementedException();
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            throw new NotImplementedException();
        }

        #endregion


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Explicit add and remove accessors keep the delegate list in f_PropertyChanged and
        /// replace it only through an atomic swap, so concurrent subscribers or unsubscribers retry
        /// rather than overwrite one another.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Snapshot of the current list, which is the starting guess for the first
                // compare-and-swap attempt.
                PropertyChangedEventHandler handler = f_PropertyChanged;
                while (true)
                {
                    PropertyChangedEventHandler expectedHandler = handler;
                    // Delegate.Combine returns a new list and leaves the snapshot untouched, so a
                    // failed attempt can simply rebuild from the fresh value.
                    PropertyChangedEventHandler handlerToAdd = (PropertyChangedEventHandler) Delegate.Combine(expectedHandler, value);
                    // CompareExchange returns the value it found; equal to expectedHandler means the
                    // write happened, different means another thread got in first and handler now
                    // holds its list.
                    handler = System.Threading.Interlocked.CompareExchange(ref f_PropertyChanged, handlerToAdd, expectedHandler);
                    if (handler == expectedHandler)
                    {
                        break;
                    }
                }
            }
            remove
            {
                // Same retry pattern as add, starting from a snapshot of the current list.
                PropertyChangedEventHandler handler = f_PropertyChanged;
                while (true)
                {
                    PropertyChangedEventHandler expectedHandler = handler;
                    // Delegate.Remove drops the last occurrence of value; if value is not
                    // subscribed it returns the same list, and removing the only handler yields
                    // null.
                    PropertyChangedEventHandler handlerToRemove = (PropertyChangedEventHandler) Delegate.Remove(expectedHandler, value);
                    // As in add, the loop ends only when the field still held the snapshot this
                    // attempt was built from.
                    handler = System.Threading.Interlocked.CompareExchange(ref f_PropertyChanged, handlerToRemove, expectedHandler);
                    if (handler == expectedHandler)
                    {
                        break;
                    }
                }
            }
        }

        #endregion


        #region IDataErrorInfo Members

        public string Error
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public string this[string columnName]
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion


        #region ISimpleBaseObj Members


        public IUnitOfWork UnitOfWork
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsNew
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region ISettingItem<T> Members

        /// <summary>
        /// An explicitly stored kind other than Default wins; otherwise the kind is inferred from T
        /// on every read and never cached.
        /// </summary>
        public Lanteno.Utils.Interfaces.Enums.SettingItemUIType UiType
        {
            get
            {
                if (fUiType == SettingItemUIType.Default)
                {
                    // Only exact type matches count, so bool? or a type derived from DirectoryInfo
                    // falls through to Default. Example: SettingsSimpleBaseItem<bool> yields
                    // Boolean, and SettingsSimpleBaseItem<string> yields Default.
                    if (SettingType == typeof(bool))
                    {
                        return SettingItemUIType.Boolean;
                    }
                    if (SettingType == typeof(System.Drawing.Color))
                    {
                        return SettingItemUIType.Color;
                    }
                    if (SettingType == typeof(DateTime))
                    {
                        return SettingItemUIType.Date;
                    }
                    if (SettingType == typeof(DirectoryInfo))
                    {
                        return SettingItemUIType.Directory;
                    }
                    if (SettingType == typeof(FontFamily))
                    {
                        return SettingItemUIType.Font;
                    }
                    if (SettingType == typeof(int))
                    {
                        return SettingItemUIType.Integer;
                    }
                    // Every enum type derives from System.Enum, so any enum T matches here.
                    // Example: SettingsSimpleBaseItem<DayOfWeek> yields Enum, while int was
                    // already matched above as Integer.
                    if (typeof(Enum).IsAssignableFrom(SettingType))
                    {
                        return SettingItemUIType.Enum;
                    }
                    else
                        return SettingItemUIType.Default;
                }
                else
                {
                    return fUiType;
                }

            }
            // Assigning Default switches back to inference from T; assigning another kind forces
            // it, even one that does not fit T, such as Boolean on a string item.
            set
            {
                if (fUiType != value)
                {
                    fUiType = value;
                }
            }
        }

        public string[] ListSource
        {
            get => f_ListSource;
            set => f_ListSource = value;
        }

        #endregion
    }
}
