using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Settings;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;

namespace Lanteno.Utils.Google
{
    /// <summary>
    /// Prism's module catalog finds this module by this name.
    /// </summary>
    [Module(ModuleName = "GoogleModule")]
    public class GoogleModule : IModule
    {
        private IUnityContainer Container;

        #region Module Members

        /// <summary>
        /// Called Automatically when the Shell calls Initialize.
        /// </summary>
        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        public GoogleModule(IUnityContainer container)
        {
            this.Container = container;
        }

        #endregion

        protected void RegisterViewsAndServices()
        {
            // One shared instance on Google's contacts feed, keeping its refresh token in the settings.
            IGoogle default3rdPartyApp = new GoogleUtils(Container.Resolve<IGoogleSettings>());

            Container.RegisterInstance(default3rdPartyApp, new ContainerControlledLifetimeManager());
        }
    }
}
