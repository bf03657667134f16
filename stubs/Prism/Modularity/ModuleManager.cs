// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity (Prism is not served by any registry).
using System;
using Unity;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Loads the modules of the catalog.
    /// </summary>
    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>
    /// Initialises every module of the catalog, each after the ones it depends on. The container
    /// builds each module, so its constructor gets the container's services.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog moduleCatalog;
        private readonly IUnityContainer container;

        public ModuleManager(IModuleCatalog moduleCatalog, IUnityContainer container)
        {
            this.moduleCatalog = moduleCatalog;
            this.container = container;
        }

        public void Run()
        {
            moduleCatalog.Initialize();
            foreach (ModuleInfo moduleInfo in moduleCatalog.Modules)
            {
                IModule module = (IModule)container.Resolve(Type.GetType(moduleInfo.ModuleType, true));
                module.Initialize();
            }
        }
    }
}
