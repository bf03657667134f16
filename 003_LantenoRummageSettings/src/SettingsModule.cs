/*
 * Loaded as a Prism module after ModelModule, this builds one settings object from the container's
 * database connection info and repository and registers that single instance under every settings
 * interface, so all consumers share one state. It then runs the main screen controller's
 * first-startup routine if such a controller is registered.
 */
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;
using Lanteno.Utils.Interfaces;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;

namespace Lanteno.Rummage.Settings
{
    /// <summary>
    /// Prism initializes ModelModule first, so whatever it registers is available to the Resolve
    /// calls below.
    /// </summary>
    [ModuleDependency("ModelModule")]
    [Module(ModuleName = "SettingsModule")]
    public class SettingsModule : IModule
    {
        internal IUnityContainer Container;

        public SettingsModule(IUnityContainer container)
        {
            Container = container;
        }

        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        protected void RegisterViewsAndServices()
        {
            //set up IRummageSettings
            IDBConnectionInfo idbcInfo = Container.Resolve<IDBConnectionInfo>();
            IRummageRepository rummageRepository = Container.Resolve<IRummageRepository>();

            // The connection info is passed whole and also as its DBLocation value.
            IRummageSettings rummageSettings = new RummageSettings(idbcInfo, rummageRepository, idbcInfo.DBLocation);
            // Each cast is checked at runtime, so an interface RummageSettings lacks throws
            // InvalidCastException during module initialization; the lifetime manager makes the
            // container hand out this same instance.
            Container.RegisterInstance<ISettingsService>((ISettingsService)rummageSettings, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IRummageSettings>(rummageSettings, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IFileIndexSettings>((IFileIndexSettings)rummageSettings, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IFacebookSettings>((IFacebookSettings)rummageSettings, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IGoogleSettings>((IGoogleSettings)rummageSettings, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<ILinkedInSettings>((ILinkedInSettings)rummageSettings, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IFileIndexAndCaptureSettings>((IFileIndexAndCaptureSettings)rummageSettings, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IParallelForEachSettings>((IParallelForEachSettings)rummageSettings, new ContainerControlledLifetimeManager());

            //make sure main window knows app load count, to determine if first time start up
            if (Container.IsRegistered<IRummageMainScreenController>())
            {
                // This runs after the settings registrations, so resolving the controller here can
                // supply it with the shared settings; without a registration, the step is skipped.
                Container.Resolve<IRummageMainScreenController>().InitFirstTimeStartupRoutineAndIncrementAppLoadCount();
            }
        }
    }
}
