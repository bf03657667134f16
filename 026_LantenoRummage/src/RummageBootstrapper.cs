using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Lanteno.Rummage.Business;
using Lanteno.Rummage.Interfaces.UI;
using Lanteno.Rummage.Model;
using Lanteno.Rummage.Model.Connection.Helpers;
using Lanteno.Rummage.Settings;
using Lanteno.Rummage.TrayService;
using Lanteno.Rummage.UI;
using Lanteno.Utils.CSVImport;
using Lanteno.Utils.Facebook;
using Lanteno.Utils.Google;
using Lanteno.Utils.Interfaces;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Indexer;
using Lanteno.Utils.LinkedIn;
using Lanteno.Utils.Outlook;
using Lanteno.Utils.Settings.UI;
using Lanteno.Utils.LoggingCore;
using Lanteno.Utils.SimpleFiles;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;

namespace Lanteno.Rummage
{
    /// <summary>
    /// Starts Rummage: the Unity container, the shell window and the modules, in dependency order.
    /// </summary>
    public class RummageBootstrapper : UnityBootstrapper
    {
        #region Module lists

        /// <summary>
        /// The modules that register services, in the order they are initialised.
        /// </summary>
        public static readonly Type[] ServiceModules =
        {
            typeof(XPOModelModule),
            typeof(SettingsModule),
            typeof(FileExtTypeModule),
            typeof(CSVModule),
            typeof(OutlookModule),
            typeof(FacebookModule),
            typeof(LinkedInModule),
            typeof(GoogleModule),
            typeof(IndexerModule),
            typeof(RummageBusinessModule),
        };

        /// <summary>
        /// The modules that put views into the shell's regions; they load after the services.
        /// </summary>
        public static readonly Type[] ViewModules =
        {
            typeof(RummageUIModule),
            typeof(RummageTrayServiceModule),
            typeof(SettingAppModule),
        };

        #endregion

        /// <summary>
        /// The folder that holds Rummage's database and index: Rummage in the user's application
        /// data folder.
        /// </summary>
        protected virtual string DataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rummage"); }
        }

        /// <summary>
        /// Prism's own messages go to Rummage's log.
        /// </summary>
        protected override ILoggerFacade CreateLogger()
        {
            return new LoggingForPrism();
        }

        protected override void ConfigureModuleCatalog()
        {
            AddModules(ServiceModules);
            AddModules(ViewModules);
        }

        protected void AddModules(IEnumerable<Type> moduleTypes)
        {
            foreach (Type moduleType in moduleTypes)
            {
                ((ModuleCatalog)ModuleCatalog).AddModule(moduleType);
            }
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            Directory.CreateDirectory(DataFolder);
            Container.RegisterInstance<IDBConnectionInfo>(new DBConnectionInfo
                                                          {
                                                              DBLocation = DataFolder,
                                                              DBName = "Rummage.db",
                                                              DBStoreType = DataStoreType.SQLLite
                                                          });
        }

        protected override DependencyObject CreateShell()
        {
            Shell shell = new Shell();
            Container.RegisterInstance<IMainShell>(shell);
            return shell;
        }

        /// <summary>
        /// The shell becomes the main window; App shows it after the modules are initialised.
        /// </summary>
        protected override void InitializeShell()
        {
            Application.Current.MainWindow = (Window)Shell;
        }
    }
}
