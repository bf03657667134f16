/*
 * Prism module that registers the main window view and view model as container singletons, then
 * places the view model's View into "MainRegion". Initialize must register before it resolves, so
 * RegisterViewsAndServices runs first.
 */
using Microsoft.Practices.Composite.Wpf.Commands;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Rummage.Interfaces.Business;
using Microsoft.Practices.Prism.Regions;
using Lanteno.Rummage.Interfaces.UI;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Loaded after the modules named ModelModule and RummageBusinessModule.
    /// </summary>
    [ModuleDependency("ModelModule")]
    [ModuleDependency("RummageBusinessModule")]
    [Module(ModuleName = "RummageUIModule")]
    public class RummageUIModule : IModule
    {
        private IUnityContainer container;
        private IRegionManager regionManager;

        public void Initialize()
        {
            RegisterViewsAndServices();

            // If no region has this name, the view is silently not added.
            if (regionManager.Regions.ContainsRegionWithName("MainRegion"))
                regionManager.Regions["MainRegion"].Add(container.Resolve<IRummageMainVM>().View);
        }

        /// <summary>
        /// The region manager and container are supplied by the container when the module is
        /// created.
        /// </summary>
        public RummageUIModule(IRegionManager regionManager, IUnityContainer cont)
        {
            container = cont;
            this.regionManager = regionManager;
        }


        protected void RegisterViewsAndServices()
        {
            IRummageRepository repository = (IRummageRepository)container.Resolve(typeof(IRummageRepository));
            IBusinessUnitFactory factory = (IBusinessUnitFactory)container.Resolve(typeof(IBusinessUnitFactory));
            // ContainerControlledLifetimeManager keeps one instance per container, so every
            // resolve of these interfaces returns the same MainWindow and MainWindowViewModel.
            container.RegisterType<IRummageMainView, MainWindow>(new ContainerControlledLifetimeManager());
            container.RegisterType<IRummageMainVM, MainWindowViewModel>(new ContainerControlledLifetimeManager());

        }

 

    }
}
