using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Enums;
using Lanteno.Utils.Interfaces.Other;

namespace Lanteno.Utils.Interfaces.Settings
{
    /// <summary>
    /// This is so we have access to all setting classes including strongly typed. Pass the BaseSettingItem and value type you expect it to be
    /// And this will convert and return the value
    /// </summary>
    /// <typeparam name="T">This is the type of value you expect when referring to the base type</typeparam>
    public class SettingBaseItemWrapper<T> : ISettingItem<T>
    {
        /// <summary>
        /// Constructor for the basic class that allows you to interact with the underlying setting item
        /// </summary>
        /// <param name="baseItem"></param>
        public SettingBaseItemWrapper(ISettingBaseItem baseItem)
        {
            // The null check comes before the type check and the event subscription, because both
            // of those read members of baseItem.
            if (baseItem == null)
            {
                throw new Exception("The baseitem can not be Null");
            }

            // The type must match exactly. A base item whose SettingType derives from T, or
            // implements it, is rejected. For example, T of object over a string setting throws.
            if (baseItem.SettingType != typeof(T))
            {
                throw new Exception("The wrapper type for the setting must match the underlying type of the setting");
            }

            this.BaseSettingItem = baseItem;
            // The base item's event now holds a reference to this wrapper, so handlers attached to
            // the wrapper keep firing while the base item raises changes.
            BaseSettingItem.PropertyChanged += BaseSettingItem_PropertyChanged;
        }

        /// <summary>
        /// Pass up the events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseSettingItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The original sender, which is the base item, is forwarded rather than this wrapper.
            if (_propertyChanged != null)
            {
                _propertyChanged(sender, e);
            }
        }


        /// <summary>
        /// Private class
        /// </summary>
        private ISettingBaseItem fBaseSettingItem;

        /// <summary>
        /// Return the underlying base class
        /// </summary>
        public ISettingBaseItem BaseSettingItem
        {
            get
            {
                return fBaseSettingItem;
            }
            set
            {
                if (fBaseSettingItem != value)
                {
                    fBaseSettingItem = value;
                }
            }
        }

        /// <summary>
        /// Returns the value of the setting cast as the expectedType
        /// </summary>
        public T SettingValue
        {
            get
            {
                // A null stored value is replaced by default(T) and written back to the base item.
                // For an int setting the stored value becomes 0; for a reference type it stays
                // null.
                if (BaseSettingItem.SettingValueAsObject == null)
                {
                    BaseSettingItem.SettingValueAsObject = default(T);
                }
                // This unboxes or casts the stored object and throws InvalidCastException if it is
                // not exactly a T.
                return (T) BaseSettingItem.SettingValueAsObject;
            }
            set
            {
                // This compares object references. A boxed value type is a new object each time,
                // so for value types the assignment always happens.
                if (BaseSettingItem.SettingValueAsObject != (object)value)
                {
                    BaseSettingItem.SettingValueAsObject = value;
                }
            }
        }

        #region ISettingsItem Implementation

        /// <summary>
        /// Used to link to inerhited classes
        /// </summary>
        public object SettingValueAsObject
        {
            get
            {
                return BaseSettingItem.SettingValueAsObject;
            }
            set
            {
                if (BaseSettingItem.SettingValueAsObject != value)
                {
                    BaseSettingItem.SettingValueAsObject = value;
                }
            }
        }

        /// <summary>
        /// Property to determine which level a setting is at
        /// </summary>
        public SettingLevel SettingLevel
        {
            get
            {
                return BaseSettingItem.SettingLevel;
            }
            set
            {
                if (BaseSettingItem.SettingLevel != value)
                {
                    BaseSettingItem.SettingLevel = value;
                }
            }
        }

        /// <summary>
        /// Returns the settings section
        /// </summary>
        public string SettingSection
        {
            get
            {
                return BaseSettingItem.SettingSection;
            }            
        }

        /// <summary>
        /// A general description of the setting and what it does
        /// </summary>
        public string Description
        {
            get
            {
                // The fallback applies only to null; an empty description is returned as it is.
                if (BaseSettingItem.Description == null)
                {
                    return BaseSettingItem.Name;
                }
                return BaseSettingItem.Description;
            }
            set
            {
                if (BaseSettingItem.Description != value)
                {
                    BaseSettingItem.Description = value;
                }
            }
        }

        /// <summary>
        /// The called name
        /// </summary>
        public string Name
        {
            get
            {
                return BaseSettingItem.Name;
            }
            set
            {
                if (BaseSettingItem.Name != value)
                {
                    BaseSettingItem.Name = value;
                }
            }
        }
        /// <summary>
        /// Save the current value to the database
        /// </summary>
        public void SerializeSetting()
        {
            BaseSettingItem.SerializeSetting();
        }

        /// <summary>
        /// Read the current value from the database, will return an object so be careful this is in line.
        /// </summary>
        /// <returns></returns>
        public object DeSerializeSetting()
        {
            return BaseSettingItem.DeSerializeSetting();
        }

        /// <summary>
        /// Returns the type of setting
        /// </summary>
        public Type SettingType
        {
            get
            {
                return BaseSettingItem.SettingType;
            }
            // Changing the type here skips the constructor's match check, so the SettingValue cast
            // can then fail.
            set
            {
                if (value != BaseSettingItem.SettingType)
                {
                    BaseSettingItem.SettingType = value;
                }
            }
        }

        /// <summary>
        /// Returns the Value of the Setting as an xml string
        /// </summary>
        public string SettingAsXML
        {
            get
            {
                return BaseSettingItem.SettingAsXML;
            }
            set
            {
                if (BaseSettingItem.SettingAsXML != value)
                {
                    BaseSettingItem.SettingAsXML = value;
                }
            }
        }

        #endregion
        #region ISimpleBaseObj Implementation

        /// <summary>
        /// Perform any last minute constructor related job here...
        /// </summary>
        public void AfterConstruction()
        {
            BaseSettingItem.AfterConstruction();
        }

        /// <summary>
        /// When was this record created?
        /// </summary>
        public DateTime CreatedDateTime
        {
            get
            {
                return BaseSettingItem.CreatedDateTime;
            }
            set
            {
                if (BaseSettingItem.CreatedDateTime != value)
                {
                    BaseSettingItem.CreatedDateTime = value;
                }
            }
        }

        /// <summary>
        /// When was this object last saved?
        /// </summary>
        public DateTime LastModifiedDateTime
        {
            get
            {
                return BaseSettingItem.LastModifiedDateTime;
            }
            set
            {
                if (BaseSettingItem.LastModifiedDateTime != value)
                {
                    BaseSettingItem.LastModifiedDateTime = value;
                }
            }
        }

        /// <summary>
        /// Version Id for the record
        /// </summary>
        public int Oid
        {
            get
            {
                return BaseSettingItem.Oid;
            }
            set
            {
                if (BaseSettingItem.Oid != value)
                {
                    BaseSettingItem.Oid = value;
                }
            }
        }

        /// <summary>
        /// Refresh and reload this object from the backing store.
        /// </summary>
        public void Reload()
        {
            BaseSettingItem.Reload();
        }

        /// <summary>
        /// Save this base setting item to the store
        /// </summary>
        public void Save()
        {
            // The save goes through only when the base item also implements IBaseObj; otherwise
            // this call does nothing.
            if (typeof(IBaseObj).IsAssignableFrom(BaseSettingItem.GetType()))
            {
                ((IBaseObj)BaseSettingItem).Save();
            }
        }

        #endregion

        #region Implementation of IComparable

        /// <summary>
        /// Allow us to sort on something o register
        /// </summary>
        /// <returns>1 if this is after the one we pass in 0 if the same and -1 if this is before the one we pass in</returns>
        public int CompareTo(Object obj)
        {
            // The argument is passed to the base item unchanged. When the base item is not
            // IComparable, every pair compares as equal.
            IComparable comparable = BaseSettingItem as IComparable;
            if (comparable != null)
            {
                return comparable.CompareTo(obj);
            }
            return 0;
        }

        #endregion

        #region Implementation of INotifyPropertyChanged
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // The field is read once before the loop on purpose; each retry reuses the value
            // returned by CompareExchange.
            [SuppressMessage("Microsoft.Performance", "CA1908:AvoidDuplicateAccessorCalls")]
            add
            {
                // This is a lock-free add. Take a snapshot, build the combined delegate, and swap
                // it in only if no other thread changed the field in between.
                PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
                PropertyChangedEventHandler eventHandler;
                do
                {
                    eventHandler = propertyChangedEventHandler;
                    PropertyChangedEventHandler newEventHandler = (PropertyChangedEventHandler)Delegate.Combine(eventHandler, value);
                    // CompareExchange returns the value it found. If that equals the snapshot, the
                    // swap succeeded; otherwise the loop retries with the newer value.
                    propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newEventHandler, eventHandler);
                } while (propertyChangedEventHandler != eventHandler);                
            }
            [SuppressMessage("Microsoft.Performance", "CA1908:AvoidDuplicateAccessorCalls")]
            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
                PropertyChangedEventHandler eventHandler;
                do
                {
                    eventHandler = propertyChangedEventHandler;
                    // Removing a handler that was never added leaves the delegate unchanged.
                    // Removing the last handler leaves null.
                    PropertyChangedEventHandler newEventHandler = (PropertyChangedEventHandler)Delegate.Remove(eventHandler, value);
                    propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newEventHandler, eventHandler);
                } while (propertyChangedEventHandler != eventHandler);  
            }
        }

        #endregion

        #region ISettingsItem Members
        /// <summary>
        /// What should we display this item as?
        /// </summary>
        public SettingItemUIType UiType
        {
            get
            {
                return BaseSettingItem.UiType;
            }

            set
            {
                if (BaseSettingItem.UiType != value)
                {
                    BaseSettingItem.UiType = value;
                }
            }
        }

        /// <summary>
        /// What list should we use for this setting item? typically used when UI type is enum.
        /// </summary>
        public string[] ListSource
        {
            get
            {
                return BaseSettingItem.ListSource;
            }
            set
            {

                if (BaseSettingItem.ListSource != value)
                {
                    BaseSettingItem.ListSource = value;
                }

            }
        }
        #endregion

        #region IBaseObj Members


        /// <summary>
        /// What unit of work belongs to this thing?
        /// </summary>
        public IUnitOfWork UnitOfWork
        {
            get
            {
                // This always returns null, whatever unit of work the base item has.
                return null;
            }
        }

        /// <summary>
        /// Delete the underlying setting item
        /// </summary>
        public void Delete()
        {
            BaseSettingItem.Delete();
        }

        #endregion
    }
}
