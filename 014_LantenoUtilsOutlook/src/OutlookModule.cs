/*
 * Prism module that, after the module named SettingsModule has loaded, registers a single
 * OutlookUtils instance in the Unity container as the IOutlook service.
 */
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;

namespace Lanteno.Utils.Outlook
{
    [Module(ModuleName = "OutlookModule")]
    [ModuleDependency("SettingsModule")]
    public class OutlookModule : IModule
    {
        private readonly IUnityContainer Container;

        #region IModule Members

        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        #endregion

        /// <summary>
        /// The container is injected when the module is created and is used later by Initialize.
        /// </summary>
        public OutlookModule(IUnityContainer container)
        {
            this.Container = container;
        }

        protected void RegisterViewsAndServices()
        {
            // ContainerControlledLifetimeManager makes every IOutlook resolve return this same
            // instance.
            Container.RegisterInstance<IOutlook>(new OutlookUtils(),
                new ContainerControlledLifetimeManager());
        }
    }
}
