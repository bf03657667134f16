using System;
using System.Diagnostics;
using System.Linq;
using Lanteno.Rummage;
using Microsoft.Practices.Prism.Modularity;
using Xunit;

namespace Rummage.Tests.UI
{
    public class StartCatalogTests
    {
        /// <summary>
        /// The start's own module lists: the catalog accepts them (every dependency name is a
        /// module in it) and orders the main view after the model and business services it
        /// resolves, and the tray after the main view it shows.
        /// </summary>
        [Fact]
        public void StartLoadsTheMainViewAfterItsServicesAndTheTrayAfterTheMainView()
        {
            var catalog = new ModuleCatalog();
            foreach (var moduleType in RummageBootstrapper.ServiceModules.Concat(RummageBootstrapper.ViewModules))
            {
                catalog.AddModule(moduleType);
            }

            catalog.Initialize();

            var order = catalog.Modules.Select(m => m.ModuleName).ToList();
            Assert.True(order.IndexOf("RummageUIModule") > order.IndexOf("ModelModule"));
            Assert.True(order.IndexOf("RummageUIModule") > order.IndexOf("RummageBusinessModule"));
            Assert.True(order.IndexOf("RummageTrayService") > order.IndexOf("RummageUIModule"));
        }

        /// <summary>
        /// The update check and the statistics post read Rummage.exe's product version as a
        /// Version.
        /// </summary>
        [Fact]
        public void RummageExeProductVersionIsAVersion()
        {
            string productVersion = FileVersionInfo.GetVersionInfo(typeof(RummageBootstrapper).Assembly.Location).ProductVersion;

            Assert.True(Version.TryParse(productVersion, out Version version), productVersion);
        }
    }
}
