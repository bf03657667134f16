// Stand-in for DevExpress XPO's persistent base classes XPBaseObject and XPObject
// (DevExpress.Xpo, which no registry serves): an object of one session, with change notices,
// Save/Delete/Reload, member access by name and the data-binding interfaces.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Base of persistent classes. A subclass needs a constructor taking (Session session); the
    /// session uses it to build objects from rows.
    /// </summary>
    public abstract class XPBaseObject : INotifyPropertyChanged, IEditableObject, ICustomTypeDescriptor, IComparable
    {
        /// <summary>The OID; 0 until the object is first written.</summary>
        internal int key;
        internal bool isNew;
        /// <summary>Order of making in the session: new objects are written in this order.</summary>
        internal long created;
        /// <summary>Member values as last read or written; null until then.</summary>
        internal object[] snapshot;
        private object[] editValues;

        /// <summary>An object of Session.DefaultSession.</summary>
        protected XPBaseObject()
            : this(Session.DefaultSession)
        {
        }

        /// <summary>A new object of the session, AfterConstruction called (not so for one built from a row).</summary>
        protected XPBaseObject(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session", "No session given and XpoDefault.Session is not set.");
            }
            Session = session;
            if (!Session.IsLoadingOnThisThread)
            {
                isNew = true;
                session.RegisterNew(this);
                AfterConstruction();
            }
        }

        public Session Session { get; private set; }

        /// <summary>True while the session sets the values read from the row.</summary>
        public bool IsLoading { get; internal set; }

        /// <summary>True once Delete was called.</summary>
        public bool IsDeleted { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Called once for a new object (not for one loaded from the store): set defaults here.</summary>
        public virtual void AfterConstruction()
        {
        }

        public virtual void Save() => Session.Save(this);

        public virtual void Delete() => Session.Delete(this);

        public virtual void Reload() => Session.Reload(this);

        /// <summary>Sets a changed value, tells the session and raises PropertyChanged (not while loading).</summary>
        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue))
            {
                return false;
            }
            propertyValueHolder = newValue;
            if (!IsLoading)
            {
                Session.MarkChanged(this);
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            return true;
        }

        public object GetMemberValue(string propertyName) => Property(propertyName).GetValue(this, null);

        public void SetMemberValue(string propertyName, object newValue) => Property(propertyName).SetValue(this, newValue, null);

        /// <summary>The value of the member the alias names.</summary>
        public object EvaluateAlias(string memberName) => GetMemberValue(memberName);

        /// <summary>Criteria strings are not part of this stand-in.</summary>
        public bool Fit(string condition) => throw new NotSupportedException("Criteria strings are not supported: " + condition);

        public object Evaluate(string expression) => throw new NotSupportedException("Criteria strings are not supported: " + expression);

        private PropertyInfo Property(string name)
        {
            PropertyInfo p = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (p == null)
            {
                throw new ArgumentException(GetType().Name + " has no member " + name, "propertyName");
            }
            return p;
        }

        private IEnumerable<PropertyInfo> EditableProperties => GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);

        /// <summary>Remembers the public property values, for CancelEdit.</summary>
        public void BeginEdit() => editValues = EditableProperties.Select(p => p.GetValue(this, null)).ToArray();

        public void EndEdit() => editValues = null;

        /// <summary>Puts back the values remembered by BeginEdit.</summary>
        public void CancelEdit()
        {
            if (editValues == null)
            {
                return;
            }
            int i = 0;
            foreach (PropertyInfo p in EditableProperties)
            {
                p.SetValue(this, editValues[i++], null);
            }
            editValues = null;
        }

        /// <summary>Orders by OID.</summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            XPBaseObject other = obj as XPBaseObject;
            if (other == null)
            {
                throw new ArgumentException("Not a persistent object", "obj");
            }
            return key.CompareTo(other.key);
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);

        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);

        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);

        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => TypeDescriptor.GetProperties(this, true);

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) => TypeDescriptor.GetProperties(this, attributes, true);

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;

    }

    /// <summary>A persistent object whose key is the integer OID the store gives it.</summary>
    public abstract class XPObject : XPBaseObject
    {
        protected XPObject()
        {
        }

        protected XPObject(Session session)
            : base(session)
        {
        }

        public int Oid
        {
            get { return key; }
            set { key = value; }
        }
    }
}
