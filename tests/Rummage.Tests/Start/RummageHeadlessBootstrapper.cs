using System.IO;
using System.Windows;
using Lanteno.Rummage;
using Unity;

namespace Rummage.Tests.Start
{
    /// <summary>
    /// Rummage.exe's own bootstrapper and module list, run without its window and with its data
    /// in the given folder.
    /// </summary>
    public class RummageHeadlessBootstrapper : RummageBootstrapper
    {
        private readonly string dataFolder;

        public RummageHeadlessBootstrapper(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        public IUnityContainer RunAndGetContainer()
        {
            Run();
            return Container;
        }

        protected override string DataFolder
        {
            get { return dataFolder; }
        }

        protected override void ConfigureModuleCatalog()
        {
            AddModules(ServiceModules);
        }

        protected override DependencyObject CreateShell()
        {
            return null;
        }
    }
}
