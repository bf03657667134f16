/*
 * Prism module that, when Initialize runs, builds four business services, passes each the module's
 * Unity container, and registers each instance under its interface as a container-held singleton.
 */
using Unity;
using Unity.Lifetime;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Other;


namespace Lanteno.Rummage.Business
{
    [Module(ModuleName = "RummageBusinessModule")]
    public class RummageBusinessModule : IModule
    {
        IUnityContainer container;

        public void Initialize()
        {            
            RegisterViewsAndServices();
        }

        /// <summary>
        /// The container comes in through constructor injection and is kept so that Initialize can
        /// register into it later.
        /// </summary>
        public RummageBusinessModule(IUnityContainer cont)
        {
            container = cont;
        }

        protected void RegisterViewsAndServices()
        {
            // Each service is created before it is registered and gets the same container, so the
            // order here decides which registrations already exist while each constructor runs.
            IRummageProgress progress = new StatusManager(container);
            // ContainerControlledLifetimeManager makes this one instance the answer to every
            // resolve of IRummageProgress.
            container.RegisterInstance<IRummageProgress>(progress, new ContainerControlledLifetimeManager());             

            IBusinessUnitFactory interactions = new BusinessUnitFactory(container);
            container.RegisterInstance<IBusinessUnitFactory>(interactions, new ContainerControlledLifetimeManager());

            IInitialDataLoad initialLoad = new InitialDataLoad(container);
            container.RegisterInstance<IInitialDataLoad>(initialLoad, new ContainerControlledLifetimeManager());
                        
            IIndexAndCapture indexerService = new BusinessIndexAndCapture(container);
            container.RegisterInstance<IIndexAndCapture>(indexerService, new ContainerControlledLifetimeManager());
        }
    }
}
