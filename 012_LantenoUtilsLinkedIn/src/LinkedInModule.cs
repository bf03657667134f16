/*
 * Registers a single shared LinkedInUtils as the container's ILinkedIn when the shell initializes
 * the module. The container comes in through the constructor and is kept for that later step.
 */
using Lanteno.Utils.LoggingCore;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;

namespace Lanteno.Utils.LinkedIn
{
    [Module(ModuleName = "LinkedInModule")]
    public class LinkedInModule : IModule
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

        public LinkedInModule(IUnityContainer container)
        {
            this.Container = container;
        }

        #endregion

        protected void RegisterViewsAndServices()
        {
            ILinkedIn default3rdPartyApp = new LinkedInUtils();

            // The variable's ILinkedIn type sets the registration type, so every resolve of
            // ILinkedIn returns this one instance for the container's lifetime.
            Container.RegisterInstance(default3rdPartyApp, new ContainerControlledLifetimeManager());
        }
    }
}
