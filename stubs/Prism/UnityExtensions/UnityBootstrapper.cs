// Stand-in for Prism 4's Microsoft.Practices.Prism.UnityExtensions (Prism is not served by any registry).
using System.Windows;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Starts a program made of modules on a Unity container. <see cref="Run"/> creates the module
    /// catalog and the container, registers the container itself, the catalog, the module manager
    /// and one region manager, creates the shell, and then initialises the modules in dependency
    /// order. A program without a window returns null from <see cref="CreateShell"/>; the shell
    /// steps are then skipped.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        protected IUnityContainer Container { get; private set; }

        protected ILoggerFacade Logger { get; private set; }

        protected IModuleCatalog ModuleCatalog { get; private set; }

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            Logger = CreateLogger();
            Logger.Log("Bootstrapper sequence starting", Category.Debug, Priority.Low);
            ModuleCatalog = CreateModuleCatalog();
            ConfigureModuleCatalog();

            Container = CreateContainer();
            ConfigureContainer();

            Shell = CreateShell();
            if (Shell != null)
            {
                // Makes regions of the shell's named ContentControls before any module adds a view.
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                InitializeShell();
            }

            Logger.Log("Initializing modules", Category.Debug, Priority.Low);
            InitializeModules();
            Logger.Log("Bootstrapper sequence completed", Category.Debug, Priority.Low);
        }

        /// <summary>
        /// The logger the framework writes to; by default one that discards the messages.
        /// </summary>
        protected virtual ILoggerFacade CreateLogger()
        {
            return new DiscardingLogger();
        }

        private class DiscardingLogger : ILoggerFacade
        {
            public void Log(string message, Category category, Priority priority)
            {
            }
        }

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        /// <summary>
        /// Where a program adds its modules to <see cref="ModuleCatalog"/>.
        /// </summary>
        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        /// <summary>
        /// Registers the catalog, the module manager and the region manager (one each); the container
        /// already resolves itself as <see cref="IUnityContainer"/>. A program overriding this calls
        /// the base first, then registers its own services.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<ILoggerFacade>(Logger);
            Container.RegisterInstance<IModuleCatalog>(ModuleCatalog, new ContainerControlledLifetimeManager());
            Container.RegisterType<IModuleManager, ModuleManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// The main window, or null for a run without one.
        /// </summary>
        protected abstract DependencyObject CreateShell();

        /// <summary>
        /// Runs once the shell exists and its regions are made, before the modules; a program shows
        /// its window here.
        /// </summary>
        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
            Container.Resolve<IModuleManager>().Run();
        }
    }
}
