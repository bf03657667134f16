using System;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;

namespace Rummage.Tests.Start
{
    /// <summary>
    /// The start's bootstrapper without its window: the given modules in the catalog, the container
    /// and module initialisation as Rummage.exe runs them.
    /// </summary>
    public class HeadlessBootstrapper : UnityBootstrapper
    {
        private readonly Type[] moduleTypes;

        public HeadlessBootstrapper(params Type[] moduleTypes)
        {
            this.moduleTypes = moduleTypes;
        }

        public IUnityContainer RunAndGetContainer()
        {
            Run();
            return Container;
        }

        protected override void ConfigureModuleCatalog()
        {
            foreach (Type moduleType in moduleTypes)
            {
                ((ModuleCatalog)ModuleCatalog).AddModule(moduleType);
            }
        }

        protected override DependencyObject CreateShell()
        {
            return null;
        }
    }
}
