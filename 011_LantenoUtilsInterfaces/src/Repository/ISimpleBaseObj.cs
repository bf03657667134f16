using System;
using System.ComponentModel;

namespace Lanteno.Utils.Interfaces.Repository
{
    /// <summary>
    /// A persistent object used for the repository pattern and storing in the repository object.
    /// </summary>
    public interface ISimpleBaseObj : INotifyPropertyChanged
    {
        /// <summary>
        /// Perform any last minute constructor related job here...
        /// </summary>
        void AfterConstruction();

        /// <summary>
        /// When was this record created?
        /// </summary>
        DateTime CreatedDateTime { get; set; }

        /// <summary>
        /// When was this object last saved?
        /// </summary>
        DateTime LastModifiedDateTime { get; set; }

        /// <summary>
        /// Version Id for the record
        /// </summary>
        int Oid { get; set; }

        /// <summary>
        /// Refresh and reload this object from the backing store.
        /// </summary>
        void Reload();

        /// <summary>
        /// What unit of work belongs to this thing?
        /// </summary>
        IUnitOfWork UnitOfWork { get; }

        /// <summary>
        /// Save this object to the store
        /// </summary>
        void Save();

        /// <summary>
        /// Delete this object mark it deleted in the database
        /// </summary>
        void Delete();
    }
}
