using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// Base of every Rummage record: an XPO object keyed by its OID, with the times the record was
    /// created and last saved. It has no table of its own, so each record class keeps these
    /// columns in its own table.
    /// </summary>
    [NonPersistent]
    public abstract class BaseObj : XPObject, IBaseObj
    {
        #region Constructors
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        protected BaseObj(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Binds the object to Session.DefaultSession.
        /// </summary>
        protected BaseObj()
        {
        }

        /// <summary>
        /// A new record is created and last modified now (UTC).
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            CreatedDateTime = DateTime.UtcNow;
            LastModifiedDateTime = CreatedDateTime;
        }
        #endregion

        #region Properties
        /// <summary>
        /// When the record was created (UTC).
        /// </summary>
        public DateTime CreatedDateTime
        {
            get { return fCreatedDateTime; }
            set { SetPropertyValue("CreatedDateTime", ref fCreatedDateTime, value); }
        }

        /// <summary>
        /// When the record was last saved (UTC).
        /// </summary>
        public DateTime LastModifiedDateTime
        {
            get { return fLastModifiedDateTime; }
            set { SetPropertyValue("LastModifiedDateTime", ref fLastModifiedDateTime, value); }
        }

        /// <summary>
        /// True until the record is first written.
        /// </summary>
        public bool IsNew
        {
            get { return Session.IsNewObject(this); }
        }

        /// <summary>
        /// The unit of work the record belongs to.
        /// </summary>
        public IUnitOfWork UnitOfWork
        {
            get { return Session as IUnitOfWork; }
        }

        /// <summary>
        /// Checks the record's values for IDataErrorInfo.
        /// </summary>
        [NonPersistent]
        public ILantenoValidation BOValidator { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Stamps LastModifiedDateTime, then saves the record with its session.
        /// </summary>
        public override void Save()
        {
            LastModifiedDateTime = DateTime.UtcNow;
            base.Save();
        }

        /// <summary>
        /// The OIDs a SQL statement gives as one comma separated value (group_concat); the values
        /// are for @p0, @p1 ...
        /// </summary>
        protected List<int> OidsFromSql(string sql, params object[] parameterValues)
        {
            object oids = Session.ExecuteScalar(sql, parameterValues);
            return oids == null ? new List<int>() : oids.ToString().Split(',').Select(int.Parse).ToList();
        }
        #endregion

        #region IDataErrorInfo Members
        /// <summary>
        /// The record as a whole has no error; its date members are checked one by one.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// The BOValidator's message for a date member; null when it is fine, not a date or there
        /// is no validator.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                object value = BOValidator == null ? null : GetMemberValue(columnName);
                return value is DateTime ? BOValidator.ValidateDateTime((DateTime)value) : null;
            }
        }
        #endregion

        #region Internal Implementation
        private DateTime fCreatedDateTime;
        private DateTime fLastModifiedDateTime;
        #endregion
    }
}
