/*
 * Registers one CSVUtils object as the ICSV service in the Unity container when Prism initializes
 * this module, using the container passed to the constructor.
 */
using Unity;
using Unity.Lifetime;
using Microsoft.Practices.Prism.Modularity;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces;

namespace Lanteno.Utils.CSVImport
{
    [Module(ModuleName = "CSVModule")]
    public class CSVModule : IModule
    {
        private IUnityContainer Container;

        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        public CSVModule(IUnityContainer container)
        {
            Container = container;
        }

        protected void RegisterViewsAndServices()
        {
            ICSV CSV = new CSVUtils();
            // ContainerControlledLifetimeManager makes every resolve of ICSV from this container
            // return this same CSVUtils object.
            Container.RegisterInstance<ICSV>(CSV, new ContainerControlledLifetimeManager());
        }
    }
}
