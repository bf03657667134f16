using System;
using DevExpress.Xpo;
using Lanteno.Rummage.Model.Helpers;
using Lanteno.Rummage.Model.RummageDBSRC;
using Lanteno.Utils.Interfaces;

namespace Lanteno.Rummage.Model.Connection.Helpers
{
    /// <summary>
    /// Opens the data store the repository works on and makes it XPO's default, with a
    /// LantenoUnitOfWork as the default session.
    /// </summary>
    public static class ConnectionHelper
    {
        /// <summary>
        /// The data layer of the store opened last; every unit of work shares its connection.
        /// </summary>
        public static IDataLayer DataLayer { get; private set; }

        /// <summary>
        /// Opens (making it if missing) the SQLite file named by the request in its folder, and
        /// makes the tables of the model's records.
        /// </summary>
        public static void Connect(DataStoreRequest request)
        {
            DataLayer = new SimpleDataLayer(System.IO.Path.Combine(request.Path ?? Environment.CurrentDirectory, request.AppName));
            XpoDefault.DataLayer = DataLayer;
            LantenoUnitOfWork defaultUnitOfWork = new LantenoUnitOfWork();
            XpoDefault.Session = defaultUnitOfWork;
            defaultUnitOfWork.UpdateSchema(typeof(FileLink).Assembly);
        }
    }
}
