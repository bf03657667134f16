using Lanteno.Utils.CSVImport;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.LinkedIn;
using Lanteno.Utils.Outlook;
using Lanteno.Utils.SimpleFiles;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Xunit;

namespace Rummage.Tests.Start
{
    /// <summary>
    /// Stands for 003's SettingsModule, which OutlookModule names as its dependency; it notes
    /// whether Outlook's service was already there when it ran.
    /// </summary>
    [Module(ModuleName = "SettingsModule")]
    public class SettingsModule : IModule
    {
        private readonly IUnityContainer container;

        public SettingsModule(IRegionManager regionManager, IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            container.RegisterInstance("OutlookRegisteredBeforeSettings", container.IsRegistered<IOutlook>());
        }
    }

    public class ModuleCatalogTests
    {
        [Fact]
        public void ModulesAreInitialisedAfterTheirDependenciesAndRegisterTheirServices()
        {
            IUnityContainer container = new HeadlessBootstrapper(
                typeof(CSVModule), typeof(LinkedInModule), typeof(OutlookModule), typeof(FileExtTypeModule), typeof(SettingsModule))
                .RunAndGetContainer();

            Assert.False(container.Resolve<bool>("OutlookRegisteredBeforeSettings"));
            Assert.IsType<CSVUtils>(container.Resolve<ICSV>());
            Assert.IsType<LinkedInUtils>(container.Resolve<ILinkedIn>());
            Assert.IsType<OutlookUtils>(container.Resolve<IOutlook>());
            Assert.IsType<FileTypeService>(container.Resolve<IFileTypeService>());
            Assert.Same(container.Resolve<IOutlook>(), container.Resolve<IOutlook>());
        }

        [Fact]
        public void ModuleDependingOnAModuleNotInTheCatalogIsRefused()
        {
            var bootstrapper = new HeadlessBootstrapper(typeof(CSVModule), typeof(OutlookModule));

            var refused = Assert.Throws<ModularityException>(() => bootstrapper.RunAndGetContainer());
            Assert.Equal("OutlookModule", refused.ModuleName);
        }
    }
}
