using Facebook;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Settings;

namespace Lanteno.Utils.Facebook
{
    /// <summary>
    /// A class that initialises the Facebook module
    /// </summary>
    [Module(ModuleName = "FacebookModule")]
    public class FacebookModule : IModule
    {
        /// <summary>
        /// Unity container initaiser
        /// </summary>
        private IUnityContainer Container;

        /// <summary>
        /// Initialise the Facebook module
        /// </summary>
        public void Initialize()
        {
            // Registers one shared FacebookUtils instance, so every IFacebook consumer shares its
            // token field and wait handle.
            RegisterViewsAndServices();
        }

        /// <summary>
        /// Sets the Unity container
        /// </summary>
        /// <param name="container"></param>
        public FacebookModule(IUnityContainer container)
        {
            // The container is kept for RegisterViewsAndServices, which runs later when Prism
            // calls Initialize.
            Container = container;
        }

        /// <summary>
        /// Register the Views and services
        /// </summary>
        protected void RegisterViewsAndServices()
        {
            // Initialise the manager with the instantiated instance
            IFacebook FacebookUtils = new FacebookUtils(Container.Resolve<IFacebookSettings>());

            // Set the instance for the registration
            Container.RegisterInstance<IFacebook>(FacebookUtils, new ContainerControlledLifetimeManager());
        }
    }

}
